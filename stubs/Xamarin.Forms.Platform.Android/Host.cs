// Stand-in for Xamarin.Forms.Platform.Android (no registry serves it): the renderer as text and the user's hands.
// The example and the tests drive the app through it: Start, then Run one command line at a time.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Android.App;
using Android.OS;
using Telerik.XamarinForms.Chart;

namespace Xamarin.Forms.Platform.Android
{
    public class Host
    {
        // Settling: the UI thread idle this long, or at most this long in all.
        public TimeSpan Quiet { get; set; } = TimeSpan.FromMilliseconds(150);
        public TimeSpan MaxSettle { get; set; } = TimeSpan.FromSeconds(2);
        public bool Quit { get; private set; }

        // One thing on the screen: its line (null: not printed), the texts a tap finds it by, what a tap does,
        // and for an entry its label and what typing into it does.
        sealed class Shown
        {
            public string Line;
            public string[] Texts = new string[0];
            public Action Tap;
            public string Label;
            public Action<string> Type;
        }

        // Android creates the activity and runs its start (OnCreate, OnStart, OnResume) on the UI thread; the user has
        // granted the permissions GRANTED before.
        public string Start<T>(params string[] granted) where T : Activity, new()
        {
            Quit = false;
            OnUi(() => ActivityThread.Launch(new T(), granted));
            Settle();
            return Screen();
        }

        // Runs one command (tap, type, choose, refresh, back, wait, sleep, resume, quit), settles, returns the screen.
        public string Run(string command)
        {
            var parts = command.Trim().Split(new[] { ' ' }, 2);
            string verb = parts[0], arg = parts.Length > 1 ? parts[1].Trim() : "";
            string note = null;
            OnUi(() => ActivityThread.Notes.Clear());
            if (verb == "wait" && double.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds))
                Thread.Sleep(TimeSpan.FromSeconds(seconds));
            else
                OnUi(() => note = Act(verb, arg));
            Settle();
            return (note == null ? "" : note + "\n") + Screen();
        }

        string Act(string verb, string arg)
        {
            switch (verb)
            {
                case "tap":
                    var target = Find(s => s.Texts.Contains(arg)) ?? Find(s => s.Texts.Any(t => t.Contains(arg, StringComparison.OrdinalIgnoreCase)));
                    target?.Tap?.Invoke();
                    return target == null ? "?? nothing shows: " + arg : null;
                case "type":
                    var entry = Visible().Where(s => s.Type != null && (arg == s.Label || arg.StartsWith(s.Label + " ")))
                        .OrderByDescending(s => s.Label.Length).FirstOrDefault();
                    entry?.Type(arg.Substring(Math.Min(arg.Length, entry.Label.Length + 1)));
                    return entry == null ? "?? no entry labelled so: " + arg : null;
                case "choose":
                    return ActivityThread.Choose(arg) ? null : "?? no open dialog has the button: " + arg;
                case "refresh":
                    var list = Descendants(CurrentPage).OfType<ListView>().FirstOrDefault(l => l.IsPullToRefreshEnabled);
                    list?.SendRefreshing();
                    return list == null ? "?? nothing to refresh" : null;
                case "back":
                    ActivityThread.Back();
                    return null;
                case "sleep":
                    ActivityThread.Open("home", -1);
                    return null;
                case "resume":
                    ActivityThread.Foreground();
                    return null;
                case "quit":
                    ActivityThread.Background();
                    Quit = true;
                    return null;
                default:
                    return "?? unknown command: " + verb;
            }
        }

        // Waits until the UI thread has been idle for Quiet (at most MaxSettle).
        public void Settle()
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            do
                Thread.Sleep(10);
            while (Looper.MainLooper.IdleTime < Quiet && clock.Elapsed < MaxSettle);
        }

        // The screen: the page's title, its toolbar items and visible elements, then what the system shows over it.
        public string Screen() => Looper.MainLooper.Invoke(() =>
        {
            var page = CurrentPage;
            var lines = page == null ? new List<string>() : new List<string> { $"== {page.Title} ==" };
            lines.AddRange(Visible().Select(s => s.Line).Where(l => l != null));
            lines.AddRange(ActivityThread.Lines());
            return string.Join("\n", lines);
        });

        static Page CurrentPage => Application.Current?.MainPage is NavigationPage navigation ? navigation.CurrentPage : Application.Current?.MainPage;

        static void OnUi(Action action)
        {
            Looper.MainLooper.Invoke(() =>
            {
                try { action(); }
                catch (Exception e) { ActivityThread.Crash(e); }
            });
        }

        Shown Find(Func<Shown, bool> match) => Visible().FirstOrDefault(s => s.Tap != null && match(s)) ?? Visible().FirstOrDefault(match);

        static IEnumerable<Element> Descendants(Element element) =>
            element == null ? Enumerable.Empty<Element>() : element.LogicalChildren.SelectMany(Descendants).Prepend(element);

        List<Shown> Visible()
        {
            var shown = new List<Shown>();
            var page = CurrentPage;
            if (page == null)
                return shown;
            foreach (var item in page.ToolbarItems)
            {
                var icon = (item.IconImageSource as FileImageSource)?.File ?? "";
                var texts = new[] { item.Text, item.Name, System.IO.Path.GetFileNameWithoutExtension(icon), icon }.Where(t => !string.IsNullOrEmpty(t)).ToArray();
                shown.Add(new Shown { Line = $"[{texts.FirstOrDefault()}]", Texts = texts, Tap = item.Activate });
            }
            Walk(page, null, null, shown);
            return shown;
        }

        // Adds what ELEMENT shows, in tree order; TAP is what a tap on it does when it has no action of its own
        // (its cell's or a gesture's), LABEL the text of the label beside an entry.
        static void Walk(Element element, Action tap, string label, List<Shown> shown)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer gesture)
                tap = () => gesture.SendTapped(view);
            switch (element)
            {
                case Label text:
                    if (!string.IsNullOrWhiteSpace(text.Text))
                        shown.Add(new Shown { Line = text.Text.Trim(), Texts = new[] { text.Text.Trim() }, Tap = tap });
                    return;
                case Button button:
                    shown.Add(new Shown { Line = $"[{button.Text}]", Texts = new[] { button.Text ?? "" }, Tap = button.IsEnabled ? button.SendClicked : (Action)null });
                    return;
                case Entry entry:
                    shown.Add(new Shown
                    {
                        Line = EntryLine(label, entry.Text, entry.Placeholder), Texts = new[] { label ?? entry.Text ?? "" }, Tap = tap ?? (() => entry.Focus()), Label = label,
                        Type = value => { entry.Focus(); entry.Text = value; entry.SendCompleted(); entry.Unfocus(); },
                    });
                    return;
                case Image image:
                    var file = (image.Source as FileImageSource)?.File ?? "";
                    shown.Add(new Shown { Texts = new[] { file, System.IO.Path.GetFileNameWithoutExtension(file) }, Tap = tap });
                    return;
                case RadCartesianChart chart:
                    shown.Add(new Shown { Line = chart.Describe() });
                    return;
                case TableView table:
                    foreach (var section in table.Root)
                    {
                        if (!string.IsNullOrWhiteSpace(section.Title))
                            shown.Add(new Shown { Line = $"-- {section.Title} --", Texts = new[] { section.Title } });
                        foreach (var cell in section)
                            WalkCell(cell, cell.OnTapped, ": ", shown);
                    }
                    return;
                case ListView list:
                    if (list.IsRefreshing)
                        shown.Add(new Shown { Line = "(refreshing)" });
                    foreach (var cell in list.LogicalChildren.OfType<Cell>())
                        WalkCell(cell, () => { list.SelectedItem = cell.BindingContext; cell.OnTapped(); }, " | ", shown, "- ");
                    return;
            }
            var children = element.LogicalChildren.ToList();
            for (int i = 0; i < children.Count; i++)
            {
                // A label followed by an entry labels it.
                if (children[i] is Label beside && i + 1 < children.Count && children[i + 1] is Entry && beside.IsVisible)
                    Walk(children[++i], tap, beside.Text, shown);
                else
                    Walk(children[i], tap, null, shown);
            }
        }

        // A cell: an entry cell, a text cell, a view cell of labels only (one line, its labels joined), or another view cell.
        static void WalkCell(Cell cell, Action tap, string joiner, List<Shown> shown, string prefix = "")
        {
            switch (cell)
            {
                case EntryCell entry:
                    shown.Add(new Shown
                    {
                        Line = prefix + EntryLine(entry.Label, entry.Text, entry.Placeholder), Texts = new[] { entry.Label ?? "" }, Tap = tap, Label = entry.Label ?? "",
                        Type = value => { entry.Text = value; entry.SendCompleted(); },
                    });
                    return;
                case TextCell text:
                    if (!string.IsNullOrWhiteSpace(text.Text) || !string.IsNullOrWhiteSpace(text.Detail))
                        shown.Add(new Shown { Line = prefix + Join(joiner, text.Text, text.Detail), Texts = new[] { text.Text ?? "", text.Detail ?? "" }, Tap = tap });
                    return;
                case ViewCell viewCell when viewCell.View != null:
                    var inner = new List<Shown>();
                    Walk(viewCell.View, tap, null, inner);
                    if (inner.All(s => s.Type == null && (s.Line == null || s.Tap == tap)) && inner.Any(s => s.Line != null))
                        shown.Add(new Shown { Line = prefix + Join(joiner, inner.Select(s => s.Line).ToArray()), Texts = inner.SelectMany(s => s.Texts).ToArray(), Tap = tap });
                    else
                        shown.AddRange(inner);
                    return;
            }
        }

        static string EntryLine(string label, string text, string placeholder) =>
            string.Join(" ", new[] { label == null ? null : label + ":", text, string.IsNullOrEmpty(placeholder) ? null : $"({placeholder})" }.Where(p => !string.IsNullOrEmpty(p)));

        static string Join(string joiner, params string[] parts) => string.Join(joiner, parts.Where(p => !string.IsNullOrWhiteSpace(p)));
    }
}
