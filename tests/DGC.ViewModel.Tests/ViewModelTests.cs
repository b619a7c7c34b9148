using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DGC.Client.Mobile.ViewModel;
using DGC.Client.Mobile.ViewModel.Core;
using DGC.Client.Mobile.ViewModel.Models;
using DGC.Contract;
using DGC.Contract.Model;
using Microsoft.Extensions.DependencyInjection;
using Prism.Navigation;
using Shiny;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Xunit;

namespace DGC.ViewModel.Tests
{
    public class ViewModelTests
    {
        static ViewModelTests() =>
            ShinyHost.ServiceProvider = new ServiceCollection().AddSingleton<IDGCDataProvider, ValueSets>().BuildServiceProvider();

        [Theory]
        [InlineData(VerificationStatus.InvalidSignature, "Потпис није исправан")]
        [InlineData(VerificationStatus.CertificateNotMatched, "Није пронађен одговарајући сертификат - QR код је можда застарео")]
        [InlineData(VerificationStatus.CertificatesNotStored, "Није пронађен ниједан сертификат")]
        [InlineData(VerificationStatus.DGCExpired, "Дигитални зелени сертификат је истекао")]
        [InlineData(VerificationStatus.IsNotDGC, "Сертификат није ЕУ Дигитални зелени сертификат")]
        [InlineData(VerificationStatus.DGCFormatError, "Неисправан формат Дигиталног зеленог сертификата")]
        [InlineData(VerificationStatus.Other, "...")]
        [InlineData(VerificationStatus.Success, "")]
        public void VerificationFailureGivesSerbianReason(VerificationStatus status, string reason)
        {
            var messages = new List<string>();
            // Each call adds exactly one message. Success still yields one, with an empty reason
            // inside the parentheses.
            ValidationPageViewModel.ConvertVerificationFailedToText(new ValidationResult(status, ValidationStatus.NotPerformed), messages);
            Assert.Equal($"Верификација QR кода није успела ({reason}).", Assert.Single(messages));
        }

        [Fact]
        public void FailedRulesGiveDescriptionSrThenEnWithIdentifier()
        {
            // Each "lang:text" argument is split at the colon into one description. With no
            // arguments the rule gets an empty description array.
            RuleCheckResult Rule(bool passed, string id, params string[] langText) => new(passed, id, new DGCBusinessRule
            {
                Identifier = id,
                Description = langText.Select(l => l.Split(':')).Select(l => new DGCBusinessRuleDescription { Language = l[0], Description = l[1] }).ToArray(),
            });
            var result = new ValidationResult(VerificationStatus.Success, ValidationStatus.Other, new RulesValidationResult(new[]
            {
                Rule(false, "VR-1", "en:Two doses", "SR:Две дозе"), Rule(false, "VR-2", "en:Negative test"),
                Rule(false, "VR-3", "de:Genesen"), Rule(false, "VR-4"), Rule(true, "VR-5", "sr:Прошло"),
            }));
            // VR-1 shows Serbian over English, and "SR" matches despite its case. VR-2 falls back
            // to English. VR-3 has only German and gets the placeholder. VR-4 has no descriptions
            // and gets empty text. The passed VR-5 is left out.
            Assert.Equal(new[] { "Две дозе (Правило: VR-1)", "Negative test (Правило: VR-2)", "<No description> (Правило: VR-3)", " (Правило: VR-4)" },
                ValidationPageViewModel.GetFailedValidators(result));
        }

        [Theory]
        [InlineData("v", "1990-05-12", "12/05/1990", "Доза вакцинације 1/2")]
        [InlineData("v", "199O-05-12", "199O-05-12", "Доза вакцинације 1/2")]
        [InlineData("t", "1990-05", "05/1990", "ПЦР тест")]
        [InlineData("r", "1990", "1990", "Прележана болест")]
        public async Task CreateShowsHolderAndDetailRows(string kind, string dob, string birthdate, string title)
        {
            // One date serves every date field, so each date row reads 01/06/2021 in
            // day/month/year form.
            DateTime day = new(2021, 6, 1);
            var dgc = new DGCJson { Dob = dob, Nam = new Nam { Gn = "Марко", Fn = "Петровић" } };
            // Expected values in display order. Codes found in ValueSets show their display text,
            // unknown codes such as J07BX03 and XYZ appear in brackets, free text appears as
            // given, and the two "-" rows are fields the test entry leaves unset.
            string[] rows = kind switch
            {
                "v" => new[] { "COVID-19", "[J07BX03]", "EU/1/20/1528", "Biontech", "1", "2", "01/06/2021", "RS", "Batut", "URN:v" },
                "t" => new[] { "COVID-19", "PCR", "-", "-", "01/06/2021", "Not detected", "Lab", "RS", "Batut", "URN:t" },
                _ => new[] { "[XYZ]", "01/06/2021", "RS", "Batut", "01/06/2021", "01/06/2021", "URN:r" },
            };
            // Only the chosen kind gets a section, so Create and GetName each see a single kind.
            if (kind == "v") dgc.V = new[] { new SectionV { Tg = "840539006", Vp = "J07BX03", Mp = "EU/1/20/1528", Ma = "ORG-100030215", Dn = 1, Sd = 2, Dt = day, Co = "RS", Is = "Batut", Ci = "URN:v" } };
            if (kind == "t") dgc.T = new[] { new SectionT { Tg = "840539006", Tt = "LP6464-4", Sc = day, Tr = "260415000", Tc = "Lab", Co = "RS", Is = "Batut", Ci = "URN:t" } };
            if (kind == "r") dgc.R = new[] { new SectionR { Tg = "XYZ", Fr = day, Co = "RS", Is = "Batut", Df = day, Du = day, Ci = "URN:r" } };

            var vm = await DGCViewModel.Create(dgc, AppType.Wallet);

            // The holder name is given name then family name. The birthdate is reformatted for as
            // many parts as parse; "199O" contains a letter O, so the raw string is shown.
            Assert.Equal(("Марко Петровић", birthdate, "URN:" + kind), (vm.HolderName, vm.Birthdate, vm.CertificateId));
            Assert.Equal(rows, vm.CertificateDetails.Select(d => d.Value));
            // The vaccination title shows dose number over series total, so Dn 1 and Sd 2 give
            // 1/2. The test title depends on the test type code.
            Assert.Equal(title, DGCTitle.GetName(dgc));
        }

        [Fact]
        public void TitleOfAntigenTestAndOfNothing()
        {
            // Another test type code gives the antigen title. A DGC with no section gives "--".
            Assert.Equal("Антигенски тест", DGCTitle.GetName(new DGCJson { T = new[] { new SectionT { Tt = "LP217198-3" } } }));
            Assert.Equal("--", DGCTitle.GetName(new DGCJson()));
        }

        [Fact]
        public Task BackCommandIsDisabledWhileItNavigates() => Task.Run(() =>
        {
            // The body runs on a pool thread outside xUnit's synchronization context. When Back
            // completes, the command's awaiting code can therefore continue inline within
            // SetResult, and the asserts right after see its final state.
            var navigation = new Navigation();
            // Only navigation and connectivity are supplied; every other service slot is null.
            var vm = new ValidationPageViewModel(new BaseServices(navigation, new Offline(), null, null, null, null, null, null, null, null, null, null), null);
            var changed = new List<string>();
            var canExecuteChanged = 0;
            vm.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
            vm.BackCommand.CanExecuteChanged += (_, _) => canExecuteChanged++;

            // Execute starts GoBackAsync, which returns Back's still-pending task. So the command
            // stays disabled: CanExecute is false, CanExecuteChanged has fired once, and
            // CanNavigate is the only property reported.
            vm.BackCommand.Execute(null);
            Assert.Equal((false, 1, "CanNavigate"), (vm.BackCommand.CanExecute(null), canExecuteChanged, string.Join(",", changed)));

            // Completing the navigation lets the command finish, which enables it again and raises
            // CanExecuteChanged a second time.
            navigation.Back.SetResult(new NavigationResult { Success = true });
            Assert.Equal((true, 2), (vm.BackCommand.CanExecute(null), canExecuteChanged));
        });

        /// <summary>
        /// Reports no network. The event accessors ignore subscribers, so no connectivity change is
        /// ever raised.
        /// </summary>
        class Offline : IConnectivity
        {
            public NetworkAccess NetworkAccess => NetworkAccess.None;
            public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged { add { } remove { } }
        }

        /// <summary>
        /// Only GoBackAsync is backed, by Back, so the test decides when the back navigation ends.
        /// </summary>
        class Navigation : INavigationService
        {
            public readonly TaskCompletionSource<INavigationResult> Back = new();
            public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true) => throw new NotImplementedException();
            public Task<INavigationResult> GoBackAsync(INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true) => Back.Task;
            public Task<INavigationResult> GoBackToRootAsync(INavigationParameters parameters = null) => throw new NotImplementedException();
        }

        /// <summary>
        /// Each tuple is a value-set id, a code and its display text, and each becomes its own
        /// ValueSet holding one value, enough for the detail rows expected above.
        /// </summary>
        class ValueSets : IDGCDataProvider
        {
            public Task<List<ValueSet>> GetValueSetsAsync() => Task.FromResult(new[]
            {
                ("disease-agent-targeted", "840539006", "COVID-19"), ("vaccines-covid-19-auth-holders", "ORG-100030215", "Biontech"),
                ("covid-19-lab-test-type", "LP6464-4", "PCR"), ("covid-19-lab-result", "260415000", "Not detected"),
            }.Select(s => new ValueSet { ValueSetId = s.Item1, ValueSetValues = new() { [s.Item2] = new ValueSetValue { Display = s.Item3 } } }).ToList());
            public DateTime DataTimestampUtc => throw new NotImplementedException();
            public Task<List<string>> GetOnboardedCountriesAsync() => throw new NotImplementedException();
            public Task<List<string>> GetValueSetIdsAsync() => throw new NotImplementedException();
            public Task<Dictionary<string, List<ValidationRule>>> GetValidationRulesForCountryAsync(string country) => throw new NotImplementedException();
            public Task<List<TrustList>> GetTrustListsForCountryAsync(string country) => throw new NotImplementedException();
            public bool IsRefreshRequired(string country = null) => throw new NotImplementedException();
            public Task RefreshData(bool force = false, string country = null, CancellationToken cancelToken = default) => throw new NotImplementedException();
        }
    }
}
