/*
 * Drives the wallet app in a child process through DeviceDriver, against a gateway shared by the
 * class. The tests cover the welcome panel, adding, listing, opening and deleting certificates,
 * restarts, and the help page. Taps find the number printed before an item's text on the current
 * screen, and each helper waits for texts that the next screen must show. Persistence is checked
 * by reading or editing the secure settings JSON in the device's data folder between runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using DGC.Tests.Shared;
using Xunit;

namespace DGC.Device.Tests
{
    /// <summary>The wallet's jobs (issue 7, 12–19), each driven on the device as the start command runs it.</summary>
    public class WalletJobsTests : IClassFixture<GatewayProcess>
    {
        static readonly JsonNode Samples = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "samples.json")));
        const string Privacy = "[launcher] open http://www.euprava.gov.rs/PolitikaPrivatnostiMojEUDZS";
        readonly GatewayProcess _gateway;

        public WalletJobsTests(GatewayProcess gateway) => _gateway = gateway;

        /// <summary>
        /// File where the wallet keeps its saved certificates and cached data.
        /// </summary>
        static string Store(DeviceDriver device) => Path.Combine(device.DataFolder, "secure", "DGC.Client.Mobile.UI.Settings.UserSettings.SecureUserSettings.json");

        /// <summary>The wallet's main page once the start's refresh is over.</summary>
        static string Started(DeviceDriver device)
        {
            // The main page only counts after the web view reports ready and the page no longer
            // shows "(refreshing)".
            device.WaitFor("[webview] invokeCSharpAction(ready)");
            return device.WaitFor(shown => shown.StartsWith("=== WMainPage") && !shown.Contains("(refreshing)"));
        }

        /// <summary>Taps the item numbered before text on the screen shown; returns the screen showing all of expected.</summary>
        static string Tap(DeviceDriver device, string shown, string text, params string[] expected)
        {
            // For example, a screen line "[3] ПРИХВАТИ" with text ПРИХВАТИ sends "3".
            device.Send(Regex.Match(shown, $@"\[(\d+)\] {Regex.Escape(text)}").Groups[1].Value);
            return device.WaitFor(expected);
        }

        /// <summary>A new wallet on its scanner (camera allowed at the prompt).</summary>
        DeviceDriver Scanner()
        {
            var device = new DeviceDriver("wallet", _gateway.Address);
            // Opens the add item, answers the camera prompt, allows access, and waits for the
            // scanner.
            Tap(device, Started(device), "ДОДАЈТЕ СЕРТИФИКАТ", "Камера нам је потребна");
            device.Send("1");
            device.WaitFor("Allow");
            device.Send("1");
            device.WaitFor("=== QRScannerPage", "Нови сертификат");
            return device;
        }

        static string Scan(DeviceDriver device, string sample, params string[] expected)
        {
            device.Send($"scan {Samples[sample]}");
            // Prepends the validation page to the expected texts, so only a result screen matches.
            return device.WaitFor(expected.Prepend("=== ValidationPage").ToArray());
        }

        /// <summary>
        /// Scans, accepts, and returns the main page once it lists the title.
        /// </summary>
        static string Add(DeviceDriver device, string sample, string title) => Tap(device, Scan(device, sample, title), "ПРИХВАТИ", "=== WMainPage", title);

        [Fact]
        public void WalletStartsOnTheWelcomePanelOrTheSavedList()
        {
            using var device = new DeviceDriver("wallet", _gateway.Address);
            var shown = Started(device);
            Assert.Contains("Добро дошли у апликацију Мој ЕУ ДЗС", shown);
            Assert.DoesNotContain("Моји сертификати", shown);
            device.Send("quit");
            device.WaitFor("[device] the app closed");
            var store = JsonNode.Parse(File.ReadAllText(Store(device)));
            // DeepClone is needed because a JsonNode can belong to only one parent.
            store["SavedUserDGCs"] = new JsonArray(new JsonObject { ["DateAdded"] = DateTime.UtcNow, ["QRString"] = Samples["vaccination"].DeepClone() });
            File.WriteAllText(Store(device), store.ToJsonString());
            // Reuses the first run's folder. A driver given a folder does not own it, so disposing
            // again leaves the folder to device.
            using var again = new DeviceDriver("wallet", _gateway.Address, device.DataFolder);
            shown = again.WaitFor("=== WMainPage", "Моји сертификати", "Доза вакцинације 2/2");
            Assert.DoesNotContain("Добро дошли", shown);
        }

        [Fact]
        public void AcceptedCertificatesAreListedNewestFirstWithTitleAndDate()
        {
            using var device = Scanner();
            var shown = Scan(device, "vaccination", "Доза вакцинације 2/2", "Валидан сертификат", "Марко Петровић", "URN:UVCI:01:RS:GW0000000001", "] ОБРИШИ", "] ПРИХВАТИ");
            shown = Tap(device, shown, "ПРИХВАТИ", "=== WMainPage", "Моји сертификати");
            Tap(device, shown, "ДОДАЈТЕ СЕРТИФИКАТ", "Нови сертификат");
            shown = Add(device, "test", "Антигенски тест");
            // The test added last is listed first: newest first, with a dd/MM/yyyy HH:mm date.
            Assert.Matches(@"\] \(image ic_type_test\) · Антигенски тест · \(image ic_calendar\) · \d\d/\d\d/\d{4} \d\d:\d\d · \[\d+\] ic_delete_pressed\n\[\d+\] \(image ic_type_vaccine\) · Доза вакцинације 2/2 · ", shown);
        }

        [Fact]
        public void DiscardingANewScanReturnsToTheScanner()
        {
            using var device = Scanner();
            // Discarding returns to the scanner, which then accepts another scan.
            Tap(device, Scan(device, "test", "Антигенски тест"), "ОБРИШИ", "=== QRScannerPage", "Нови сертификат");
            Scan(device, "recovery", "Прележана болест", "] ПРИХВАТИ");
        }

        [Fact]
        public void ASavedCertificateOpensWithoutAcceptOrDiscard()
        {
            using var device = Scanner();
            // A list entry is opened by its type icon. A saved certificate shows OK instead of
            // accept and discard.
            var shown = Tap(device, Add(device, "vaccination", "Доза вакцинације 2/2"), "(image ic_type_vaccine)", "=== ValidationPage", "Марко Петровић", "] OK");
            Assert.DoesNotContain("ПРИХВАТИ", shown);
            Assert.DoesNotContain("ОБРИШИ", shown);
            Tap(device, shown, "OK", "=== WMainPage", "Моји сертификати");
        }

        [Fact]
        public void AnInvalidCertificateListsItsReasonsUnderTheInfoButton()
        {
            using var device = Scanner();
            // The reasons open from the red info button and name the failed rule.
            Tap(device, Scan(device, "failsRule", "Невалидан сертификат"), "ic_info_red", "Валидација правила није успела.", "(Правило: VR-RS-0001)");
        }

        [Fact]
        public void DeletingFromTheListAsksFirst()
        {
            using var device = Scanner();
            var list = Add(device, "recovery", "Прележана болест");
            var popup = Tap(device, list, "ic_delete_pressed", "=== ConfirmationPopup", "Прележана болест");
            // Cancel keeps the entry listed, and the popup opens again from the same list.
            Tap(device, popup, "Одустани", "=== WMainPage", "Прележана болест");
            Tap(device, list, "ic_delete_pressed", "=== ConfirmationPopup");
            // Confirm empties the list back to the welcome panel and clears SavedUserDGCs in the
            // store.
            Tap(device, popup, "Потврди", "=== WMainPage", "Добро дошли");
            Assert.Empty(JsonNode.Parse(File.ReadAllText(Store(device)))["SavedUserDGCs"].AsArray());
        }

        [Fact]
        public void SavedCertificatesAndDataOutliveARestartWithoutTheGateway()
        {
            using var device = Scanner();
            Add(device, "vaccination", "Доза вакцинације 2/2");
            device.Send("quit");
            device.WaitFor("[device] the app closed");
            // Restarts on the same folder with a gateway address from FreePort. The saved
            // certificate is still listed, and a new scan still validates.
            using var again = new DeviceDriver("wallet", $"http://localhost:{GatewayProcess.FreePort()}/", device.DataFolder);
            var shown = again.WaitFor("=== WMainPage", "Доза вакцинације 2/2");
            Tap(again, shown, "ДОДАЈТЕ СЕРТИФИКАТ", "Нови сертификат");
            Scan(again, "test", "Антигенски тест", "Валидан сертификат");
        }

        [Fact]
        public void HelpShowsTheVersionAndBothPrivacyButtonsOpenTheAddress()
        {
            using var device = new DeviceDriver("wallet", _gateway.Address);
            var main = Started(device);
            Tap(device, main, "Политика приватности", Privacy);
            // The version text is fixed at 1.0.0 here.
            var help = Tap(device, main, "ic_help", "=== WManualsPage", "О апликацији (v1.0.0)");
            Tap(device, help, "Политика приватности", Privacy);
            Tap(device, help, "Затвори", "=== WMainPage");
        }
    }
}
