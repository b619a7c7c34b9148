// Stand-in for the phone / device host: its screen as text. Prints the visible texts of the top page in
// order, numbering what can be tapped (buttons, tappable views and spans, list rows, collection items).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Xamarin.Forms;

namespace DeviceHost
{
    /// <summary>An alert or a system prompt over the screen; Answer gets the index of the button, or -1 for back.</summary>
    public sealed record Dialog(string[] Lines, string[] Buttons, Action<int> Answer);

    sealed class Screen
    {
        readonly ConditionalWeakTable<CollectionView, Dictionary<object, View>> _itemViews = new();
        List<Action> _taps = new List<Action>();

        /// <summary>The taps of the last rendered screen, by their printed number (1-based).</summary>
        public Action Tap(int number) => number >= 1 && number <= _taps.Count ? _taps[number - 1] : null;

        public string Render(Page page, Dialog dialog)
        {
            _taps = new List<Action>();
            var lines = new List<string>();
            if (dialog != null)
            {
                lines.AddRange(dialog.Lines.Where(l => !string.IsNullOrWhiteSpace(l)));
                for (var i = 0; i < dialog.Buttons.Length; i++) { var answer = i; lines.Add($"[{Number(() => dialog.Answer(answer))}] {dialog.Buttons[i]}"); }
            }
            else if (page != null) Walk(page, lines);
            var sb = new StringBuilder($"=== {page?.GetType().Name ?? "(no page)"}{(dialog != null ? " alert" : "")}\n");
            foreach (var line in lines) sb.Append(line).Append('\n');
            return sb.Append("---").ToString();
        }

        /// <summary>The visible elements under root, in order (list rows not included).</summary>
        public static IEnumerable<Element> Visible(Element root)
        {
            if (root is VisualElement v && !v.IsVisible) yield break;
            yield return root;
            if (root is ListView || root is ItemsView) yield break;
            foreach (var child in ((IElementController)root).LogicalChildren.ToList())
                foreach (var e in Visible(child)) yield return e;
        }

        int Number(Action tap) { _taps.Add(tap); return _taps.Count; }

        void Walk(Element e, List<string> lines)
        {
            // Only IsVisible hides an element here, so one with zero Opacity is still printed,
            // though a device shows nothing for it.
            if (e is VisualElement v && !v.IsVisible) return;
            if (e is View view && !(e is Button || e is ImageButton) && Tapper(view.GestureRecognizers) is TapGestureRecognizer tap)
                lines.Add($"[{Number(() => tap.SendTapped(view))}] {Inline(e, Show)}");
            else Show(e, lines);
        }

        void Show(Element e, List<string> lines)
        {
            if (e is RefreshView { IsRefreshing: true }) lines.Add("(refreshing)");
            switch (e)
            {
                case Label l:
                    var text = l.FormattedText == null ? l.Text : string.Concat(l.FormattedText.Spans.Select(s =>
                        Tapper(s.GestureRecognizers) is TapGestureRecognizer t ? $"[{Number(() => t.SendTapped(l))}] {s.Text}" : s.Text));
                    if (!string.IsNullOrWhiteSpace(text)) lines.Add(text);
                    return;
                case Button b:
                    lines.Add($"[{Number(((IButtonController)b).SendClicked)}] {(string.IsNullOrWhiteSpace(b.Text) ? Name(b.ImageSource) ?? "button" : b.Text)}");
                    return;
                case ImageButton ib:
                    lines.Add($"[{Number(((IButtonController)ib).SendClicked)}] {Name(ib.Source) ?? "image button"}");
                    return;
                case Image i:
                    if (i.Source != null) lines.Add($"(image{(Name(i.Source) is string n ? " " + n : "")})");
                    return;
                case ListView lv:
                    for (var row = 0; row < lv.TemplatedItems.Count; row++)
                    {
                        var cell = lv.TemplatedItems[row];
                        var index = row;
                        lines.Add($"[{Number(() => lv.NotifyRowTapped(index, cell))}] {Inline(cell, ShowCell)}");
                    }
                    return;
                case CollectionView cv:
                    var items = cv.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
                    // An EmptyView that is a view prints nothing here, and neither does a Footer,
                    // though Xamarin.Forms displays both.
                    if (items.Count == 0 && cv.EmptyView is string empty) lines.Add(empty);
                    if (cv.Header is View header) // shown above the items, bound to what the list is bound to
                    {
                        if (header.Parent != cv) cv.AddLogicalChild(header);
                        Walk(header, lines);
                    }
                    var views = _itemViews.GetOrCreateValue(cv);
                    foreach (var gone in views.Keys.Except(items).ToList()) { cv.RemoveLogicalChild(views[gone]); views.Remove(gone); }
                    foreach (var item in items)
                    {
                        if (!views.TryGetValue(item, out var itemView))
                        {
                            var template = cv.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, cv) : cv.ItemTemplate;
                            itemView = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                            itemView.BindingContext = item;
                            cv.AddLogicalChild(itemView);
                            views[item] = itemView;
                        }
                        lines.Add($"[{Number(() => Select(cv, item))}] {Inline(itemView, Walk)}");
                    }
                    return;
                // A web view's page content is not printed here, though a device displays it.
                case WebView _:
                    return;
            }
            foreach (var child in ((IElementController)e).LogicalChildren.ToList()) Walk(child, lines);
        }

        void ShowCell(Element cell, List<string> lines)
        {
            switch (cell)
            {
                case ViewCell vc: if (vc.View != null) Walk(vc.View, lines); break;
                case TextCell tc: lines.Add(tc.Text); lines.Add(tc.Detail); break;
            }
        }

        static string Inline(Element e, Action<Element, List<string>> show)
        {
            var parts = new List<string>();
            show(e, parts);
            return string.Join(" · ", parts.Where(p => !string.IsNullOrWhiteSpace(p)));
        }

        static TapGestureRecognizer Tapper(IEnumerable<IGestureRecognizer> recognizers) => recognizers.OfType<TapGestureRecognizer>().FirstOrDefault();

        static string Name(ImageSource source) => source switch
        {
            FileImageSource f => f.File,
            UriImageSource u => u.Uri?.ToString(),
            FontImageSource g => g.Glyph,
            _ => null,
        };

        // As the platform does on a tap: a single selection takes the item, a multiple one toggles it.
        static void Select(CollectionView cv, object item)
        {
            if (cv.SelectionMode == SelectionMode.Single) cv.SelectedItem = item;
            else if (cv.SelectionMode == SelectionMode.Multiple && !cv.SelectedItems.Remove(item)) cv.SelectedItems.Add(item);
        }
    }
}
