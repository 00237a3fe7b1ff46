// Stand-in for the phone's screen and touch (what Xamarin.Forms' Android renderers and the user do):
// the shown page is printed as text, interactive elements numbered, and typed commands act on them.
// NOT an Android or Xamarin.Forms API: the host program and the tests use it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.App;
using Plugin.Fingerprint;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Shows the top page (modal top, else the navigation page's current page, else the main page)
    /// whenever it changes and on "show": its title, then each visible element in order, the
    /// interactive ones numbered; posted notifications under it; then the first alert, action
    /// sheet, prompt, sensor or file request that waits for an answer.
    /// </summary>
    public static class StandInScreen
    {
        #region Fields
        private static readonly object Subscriber = new object();
        private static readonly List<object> Numbered = new List<object>();
        private static readonly List<Prompt> Prompts = new List<Prompt>();
        private static readonly HashSet<WebView> Loaded = new HashSet<WebView>();
        private static readonly Dictionary<WebView, WebViewRenderer> Renderers = new Dictionary<WebView, WebViewRenderer>();
        private static readonly Dictionary<WebView, string> WebPageTexts = new Dictionary<WebView, string>();
        private static readonly HashSet<Picker> Pickers = new HashSet<Picker>();
        private static readonly HashSet<ScrollView> ScrollViews = new HashSet<ScrollView>();
        private static List<Page> _shown = new List<Page>();
        private static Prompt _printedPrompt;
        private static string _lastText;
        private static bool _started;

        /// <summary>
        /// The typed commands: the first word, then the rest of the line.
        /// </summary>
        private static readonly Dictionary<string, Action<string>> Commands = new Dictionary<string, Action<string>>(StringComparer.OrdinalIgnoreCase)
        {
            ["show"] = _ => Show(),
            ["tap"] = arg => Tap(Target(arg)),
            ["go"] = arg => Navigate((WebView)Target(First(arg, out var url)), url, true),
            ["file"] = arg => ChooseFile((WebView)Target(arg)),
            ["type"] = arg => Type(Target(First(arg, out var text)), text),
            ["pick"] = arg => Pick(Target(First(arg, out var item)), item),
            ["back"] = _ => Back(),
            ["answer"] = Answer,
            ["push"] = arg => Firebase.Messaging.FirebaseMessagingService.Deliver(new Firebase.Messaging.RemoteMessage("stand-in", Pairs(arg))),
            ["sleep"] = _ => global::Android.App.Application.CurrentActivity?.Pause(),
            ["resume"] = _ => global::Android.App.Application.CurrentActivity?.Resume(),
            ["quit"] = _ => MainLoop.Instance.Quit(),
        };
        #endregion

        #region Properties
        /// <summary>
        /// Where the screen is printed.
        /// </summary>
        public static TextWriter Out { get; set; } = Console.Out;

        /// <summary>
        /// The page on top, as last printed.
        /// </summary>
        public static Page ShownPage => _shown.LastOrDefault();

        /// <summary>
        /// The whole screen as last printed.
        /// </summary>
        public static string Text { get; private set; } = "";

        /// <summary>
        /// The alert, action sheet, prompt, sensor or file request that waits for an answer; null if none.
        /// </summary>
        public static string Question => Prompts.FirstOrDefault()?.Text;

        /// <summary>
        /// The last alert, action sheet, prompt, sensor or file request asked.
        /// </summary>
        public static string LastQuestion { get; private set; }
        #endregion

        #region Methods
        /// <summary>
        /// Takes over what the phone's screen shows (a new activity starts with a clear screen):
        /// alerts, sensor and file prompts, the apps that open links and files, and the pages after
        /// each piece of work on the main loop.
        /// </summary>
        internal static void Start()
        {
            Prompts.Clear();
            Numbered.Clear();
            Loaded.Clear();
            Renderers.Clear();
            WebPageTexts.Clear();
            Pickers.Clear();
            ScrollViews.Clear();
            _shown = new List<Page>();
            if (_started)
                return;
            _started = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName, (page, a) =>
                Ask("Alert " + Quote(a.Title) + ": " + a.Message + Buttons(a.Accept, a.Cancel),
                    answer => Is(answer, a.Accept) ? Done(() => a.SetResult(true)) : Is(answer, a.Cancel) && Done(() => a.SetResult(false))));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Subscriber, Page.ActionSheetSignalName, (page, a) =>
            {
                var buttons = (a.Buttons ?? new string[0]).Concat(new[] { a.Destruction, a.Cancel }).Where(b => b != null).ToList();
                Ask("Action sheet " + Quote(a.Title) + ":" + Buttons(buttons.ToArray()),
                    answer => buttons.Any(b => Is(answer, b)) && Done(() => a.SetResult(buttons.First(b => Is(answer, b)))));
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(Subscriber, Page.PromptSignalName, (page, a) =>
                Ask("Prompt " + Quote(a.Title) + ": " + a.Message + " (answer the text)" + Buttons(a.Accept, a.Cancel),
                    answer => Done(() => a.SetResult(Is(answer, a.Cancel) ? null : answer))));
            CrossFingerprint.StandInPrompt = config => Answered<bool>("Fingerprint " + Quote(config.Title) + ": " + config.Reason + Buttons("yes", "no"),
                (answer, result) => Is(answer, "yes") ? Done(() => result.SetResult(true)) : Is(answer, "no") && Done(() => result.SetResult(false)));
            StandInHost.AskForFile = prompt => Answered<string>("File: " + prompt + " (answer a file's path)",
                (answer, result) => Done(() => result.SetResult(answer)));
            StandInHost.OpenRequest = request =>
            {
                Print("Opened by another app: " + request);
                return Task.CompletedTask;
            };
            MainLoop.AfterEach = Check;
            MainLoop.WaitsOnUser = () => Prompts.Count > 0;
        }

        /// <summary>
        /// Runs a typed command on the main loop.
        /// </summary>
        public static void Command(string line)
        {
            MainLoop.Instance.Post(_ =>
            {
                var word = First(line.Trim(), out var rest);
                try
                {
                    if (!Commands.TryGetValue(word, out var command))
                        throw new ArgumentException("Commands: " + string.Join(", ", Commands.Keys) + ".");
                    command(rest);
                }
                catch (Exception ex) when (ex is ArgumentException || ex is InvalidCastException || ex is FormatException)
                {
                    Print("! " + ex.Message);
                }
            }, null);
        }

        /// <summary>
        /// After each piece of work: every page the app holds is live (so its alerts reach the
        /// screen); when the top page changed, the pages that left disappear, the new ones appear,
        /// and the screen is printed; else a new question is printed.
        /// </summary>
        private static void Check()
        {
            var app = Application.Current;
            for (int i = 0; i < 10 && app?.MainPage != null; i++)
            {
                var modals = app.NavigationProxy.ModalStack;
                foreach (var page in new[] { app.MainPage }.Concat(modals))
                    Enable(page);
                var chain = new List<Page> { modals.LastOrDefault() ?? app.MainPage };
                while (chain.Last() is IPageContainer<Page> container && container.CurrentPage != null)
                    chain.Add(container.CurrentPage);
                if (chain.Last() == ShownPage)
                    break;
                foreach (var page in Enumerable.Reverse(_shown).Except(chain))
                    page.SendDisappearing();
                _shown = chain;
                foreach (var page in chain)
                {
                    page.SendAppearing();
                    HookPickers(page);
                    HookScrollViews(page);
                }
                Show();
            }
            if (Prompts.Count > 0 && Prompts[0] != _printedPrompt)
            {
                _printedPrompt = Prompts[0];
                Print("? " + _printedPrompt.Text);
            }
        }

        private static void Enable(Page page)
        {
            page.IsPlatformEnabled = true;
            foreach (var child in ((IElementController)page).LogicalChildren.OfType<Page>())
                Enable(child);
        }

        /// <summary>
        /// A picker the app focuses (even a hidden one) opens its list as a dialog, as Android's
        /// renderer does: answering an item picks it.
        /// </summary>
        private static void HookPickers(Element element)
        {
            if (element is Picker picker && Pickers.Add(picker))
            {
                picker.FocusChangeRequested += (sender, e) =>
                {
                    if (!e.Focus)
                        return;
                    e.Result = true;
                    var items = picker.Items.ToList();
                    Ask("Picker " + Quote(picker.Title) + ":" + Buttons(items.Concat(new[] { "Cancel" }).ToArray()),
                        answer => Is(answer, "Cancel") || items.Any(i => Is(answer, i)) && Done(() => picker.SelectedIndex = items.FindIndex(i => Is(answer, i))));
                };
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                HookPickers(child);
        }

        /// <summary>
        /// A scroll the app asks for is done at once, as Android's renderer reports it when it
        /// has scrolled (ScrollToAsync ends).
        /// </summary>
        private static void HookScrollViews(Element element)
        {
            if (element is ScrollView scrollView && ScrollViews.Add(scrollView))
            {
                scrollView.ScrollToRequested += (sender, e) =>
                {
                    var controller = (IScrollViewController)scrollView;
                    if (e.Mode == ScrollToMode.Position)
                        controller.SetScrolledPosition(e.ScrollX, e.ScrollY);
                    controller.SendScrollFinished();
                };
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                HookScrollViews(child);
        }

        private static void Show(bool write = true)
        {
            var text = new StringBuilder();
            Numbered.Clear();
            _lastText = null;
            var page = ShownPage;
            if (page != null)
            {
                text.AppendLine("=== " + (string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title) + " ===");
                Describe(page, 0, false, text);
            }
            if (NotificationManager.Posted.Count > 0)
                text.AppendLine("--- Notifications ---");
            foreach (var notification in NotificationManager.Posted)
                Line(notification, "Notification " + Quote(notification.ContentText), 0, text);
            _printedPrompt = Prompts.FirstOrDefault();
            if (_printedPrompt != null)
                text.AppendLine("? " + _printedPrompt.Text);
            Text = text.ToString();
            if (!write)
                return;
            Out.Write(Text);
            Out.Flush();
        }

        /// <summary>
        /// One element and what it holds; row texts are not repeated inside the row.
        /// </summary>
        private static void Describe(Element element, int depth, bool inRow, StringBuilder text)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                // A hidden web view still loads its page, as Android's does.
                if (element is WebView hiddenWebView)
                    Load(hiddenWebView);
                return;
            }
            switch (element)
            {
                case Label label:
                    var spans = label.FormattedText?.Spans ?? new List<Span>();
                    var labelText = label.FormattedText != null ? string.Concat(spans.Select(s => s.Text)) : label.Text;
                    if (Tappable(label))
                        Line(label, "Label " + Quote(labelText), depth, text);
                    else if (!inRow && !string.IsNullOrEmpty(labelText))
                        text.AppendLine(new string(' ', depth * 2) + labelText);
                    _lastText = labelText;
                    foreach (var span in spans.Where(s => s.GestureRecognizers.OfType<TapGestureRecognizer>().Any()))
                        Line(Tuple.Create(label, span), "Span " + Quote(span.Text), depth, text);
                    return;
                case Button button:
                    Line(button, "Button " + Quote(button.Text) + (button.IsEnabled ? "" : " (disabled)"), depth, text);
                    return;
                case ImageButton imageButton:
                    Line(imageButton, "Image " + Quote(SourceName(imageButton.Source)), depth, text);
                    return;
                case Image image:
                    if (Tappable(image))
                        Line(image, "Image " + Quote(SourceName(image.Source)), depth, text);
                    return;
                case Entry entry:
                    var entered = entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? "***" : entry.Text ?? "";
                    Line(entry, "Entry " + Quote(entry.Placeholder) + " = " + Quote(entered), depth, text);
                    return;
                case Editor editor:
                    Line(editor, "Editor " + Quote(editor.Placeholder) + " = " + Quote(editor.Text ?? ""), depth, text);
                    return;
                case Switch toggle:
                    Line(toggle, "Switch " + Quote(_lastText) + " = " + (toggle.IsToggled ? "on" : "off"), depth, text);
                    return;
                case CheckBox checkBox:
                    Line(checkBox, "CheckBox = " + (checkBox.IsChecked ? "checked" : "unchecked"), depth, text);
                    return;
                case Picker picker:
                    var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "";
                    Line(picker, "Picker " + Quote(picker.Title) + " = " + Quote(selected) + " (items: " + string.Join(", ", picker.Items) + ")", depth, text);
                    return;
                case DatePicker datePicker:
                    Line(datePicker, "DatePicker = " + datePicker.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), depth, text);
                    return;
                case WebView webView:
                    Load(webView);
                    var html = (webView.Source as HtmlWebViewSource)?.Html ?? "";
                    Line(webView, "WebView " + (webView.Source is UrlWebViewSource url ? url.Url : "html " + Quote(html.Substring(0, Math.Min(60, html.Length)))), depth, text);
                    if (WebPageTexts.TryGetValue(webView, out var shownPage))
                        foreach (var pageLine in shownPage.Split('\n'))
                            text.AppendLine(new string(' ', (depth + 1) * 2) + pageLine);
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                        text.AppendLine(new string(' ', depth * 2) + "(busy)");
                    return;
                case ListView list:
                    var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                    for (int i = 0; i < cells.Count; i++)
                    {
                        int index = i;
                        var cell = cells[i];
                        Row(() => list.NotifyRowTapped(index, cell), cell is ViewCell viewCell ? viewCell.View : cell, depth, text);
                    }
                    return;
                case CollectionView collection:
                    foreach (var item in collection.ItemsSource?.Cast<object>() ?? new object[0])
                    {
                        var template = collection.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, collection) : collection.ItemTemplate;
                        var view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                        view.BindingContext = item;
                        Row(() => collection.SelectedItem = item, view, depth, text);
                    }
                    return;
            }
            if (element is View tapped && Tappable(tapped))
                Line(tapped, tapped.GetType().Name, depth++, text);
            foreach (var child in ((IElementController)element).LogicalChildren)
                Describe(child, depth, inRow, text);
        }

        /// <summary>
        /// A list row: numbered with its texts, then the interactive elements inside it.
        /// </summary>
        private static void Row(Action tap, Element content, int depth, StringBuilder text)
        {
            var texts = content is TextCell textCell ? new[] { textCell.Text, textCell.Detail } : Texts(content);
            Line(tap, "Item " + Quote(string.Join(" | ", texts.Where(t => !string.IsNullOrEmpty(t)))), depth, text);
            if (content is View)
                Describe(content, depth + 1, true, text);
        }

        private static IEnumerable<string> Texts(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return new string[0];
            if (element is Label label)
                return new[] { label.FormattedText?.ToString() ?? label.Text };
            return ((IElementController)element).LogicalChildren.SelectMany(Texts);
        }

        private static void Line(object target, string description, int depth, StringBuilder text)
        {
            Numbered.Add(target);
            text.AppendLine(new string(' ', depth * 2) + "[" + Numbered.Count + "] " + description);
        }

        private static bool Tappable(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        private static string SourceName(ImageSource source) =>
            source is FileImageSource file ? file.File : source is UriImageSource uri ? uri.Uri?.ToString() : source?.GetType().Name;

        private static object Target(string number)
        {
            // The numbers are those of the screen as it is now: if number n stands for something
            // else than when the screen was last printed (a step of the page shown, a list
            // loaded), the screen is printed again and the command is not run.
            var printed = Numbers(Text);
            Show(false);
            var now = Numbers(Text);
            if (int.TryParse(number, out var k) && k >= 1 && (k > printed.Count || k > now.Count || printed[k - 1] != now[k - 1]))
            {
                Out.Write(Text);
                throw new ArgumentException("The screen changed since it was printed: its numbers are above; type the command again.");
            }
            if (!int.TryParse(number, out var n) || n < 1 || n > Numbered.Count)
                throw new ArgumentException("There is no [" + number + "] on the screen.");
            return Numbered[n - 1];
        }

        private static void Tap(object target)
        {
            switch (target)
            {
                case IButtonController button:
                    button.SendClicked();
                    break;
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    break;
                case CheckBox checkBox:
                    checkBox.IsChecked = !checkBox.IsChecked;
                    break;
                case Action row:
                    row();
                    break;
                case Tuple<Label, Span> span:
                    foreach (var tap in span.Item2.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        tap.SendTapped(span.Item1);
                    break;
                case View view when Tappable(view):
                    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        tap.SendTapped(view);
                    break;
                case Notification notification:
                    if (notification.AutoCancel)
                        NotificationManager.Posted.Remove(notification);
                    notification.ContentIntent?.Send();
                    break;
                default:
                    throw new ArgumentException("That is not something to tap (type into an entry, pick from a picker).");
            }
        }

        private static void Type(object target, string text)
        {
            switch (target)
            {
                case Entry entry:
                    entry.Text = text;
                    entry.SendCompleted();
                    break;
                case Editor editor:
                    editor.Text = text;
                    editor.SendCompleted();
                    break;
                default:
                    throw new ArgumentException("Only an entry or an editor takes typing.");
            }
        }

        /// <summary>
        /// A picker's item by its text, else by its place (1 for the first); a date picker's date as yyyy-MM-dd.
        /// </summary>
        private static void Pick(object target, string item)
        {
            if (target is DatePicker datePicker)
            {
                datePicker.Date = DateTime.ParseExact(item, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                return;
            }
            var picker = target as Picker ?? throw new ArgumentException("Only a picker or a date picker picks.");
            int index = picker.Items.ToList().FindIndex(i => Is(item, i));
            if (index < 0 && int.TryParse(item, out var place) && place >= 1 && place <= picker.Items.Count)
                index = place - 1;
            if (index < 0)
                throw new ArgumentException("The picker has no item " + Quote(item) + ".");
            picker.SelectedIndex = index;
        }

        /// <summary>
        /// A web view loads a page: Navigating, then (unless cancelled) the source and Navigated, as
        /// Android's renderer reports a link followed, a script's navigation or a source set. A web
        /// address is loaded with a real GET first: the screen shows the page's text and links
        /// under the web view, and a load that fails (no connection) is reported as failed.
        /// </summary>
        private static void Navigate(WebView webView, string url, bool followed)
        {
            var source = new UrlWebViewSource { Url = url };
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            ((IWebViewController)webView).SendNavigating(navigating);
            if (navigating.Cancel)
                return;
            if (followed)
            {
                Loaded.Remove(webView);
                ((IElementController)webView).SetValueFromRenderer(WebView.SourceProperty, source);
                Loaded.Add(webView);
            }
            WebPageTexts.Remove(webView);
            if (!Uri.TryCreate(url, UriKind.Absolute, out var address) || (address.Scheme != Uri.UriSchemeHttp && address.Scheme != Uri.UriSchemeHttps))
            {
                ((IWebViewController)webView).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, WebNavigationResult.Success));
                return;
            }
            // The load is work under way on the main loop until its page is shown.
            var loop = MainLoop.Instance;
            loop.OperationStarted();
            Task.Run(() => Get(url)).ContinueWith(load => loop.Post(_ =>
            {
                loop.OperationCompleted();
                var result = load.IsCanceled ? WebNavigationResult.Timeout : load.IsFaulted ? WebNavigationResult.Failure : WebNavigationResult.Success;
                WebPageTexts[webView] = result == WebNavigationResult.Success ? load.Result : "Webpage not available" + (load.IsFaulted ? ": " + load.Exception.GetBaseException().Message : "");
                ((IWebViewController)webView).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, result));
                Element page = webView;
                while (page != null && !(page is Page))
                    page = page.Parent;
                if (page == ShownPage)
                    Show();
            }, null));
        }

        /// <summary>
        /// The page at a web address, as text: its lines, then each link's text and address
        /// (relative ones made absolute).
        /// </summary>
        private static async Task<string> Get(string url)
        {
            string html;
            using (var client = new System.Net.Http.HttpClient())
                html = await (await client.GetAsync(url)).Content.ReadAsStringAsync();
            var links = Regex.Matches(html, @"<a\s[^>]*href\s*=\s*""([^""]*)""[^>]*>([\s\S]*?)</a>", RegexOptions.IgnoreCase).Cast<Match>().Select(link =>
            {
                var href = WebUtility.HtmlDecode(link.Groups[1].Value);
                return "Link " + Quote(PlainText(link.Groups[2].Value).Trim()) + ": " + (Uri.TryCreate(href, UriKind.Absolute, out _) ? href : new Uri(new Uri(url), href).AbsoluteUri);
            });
            var body = Regex.Replace(html, @"<(head|script|style)\b[\s\S]*?</\1>", "", RegexOptions.IgnoreCase);
            body = Regex.Replace(body, @"<(br|p|div|h\d|li|tr)\b[^>]*>|</(p|div|h\d|li|tr)>", "\n", RegexOptions.IgnoreCase);
            var lines = PlainText(body).Split('\n').Select(line => Regex.Replace(line, @"\s+", " ").Trim()).Where(line => line.Length > 0);
            return string.Join("\n", lines.Concat(links));
        }

        private static string PlainText(string html) => WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", ""));

        /// <summary>
        /// The first time a web view is shown it loads its source, and again whenever the app sets
        /// it. A web view the app exports a renderer for gets it then, as on Android.
        /// </summary>
        private static void Load(WebView webView)
        {
            if (!Loaded.Add(webView))
                return;
            var rendererType = Internals.Registrar.Registered.GetHandlerType(webView.GetType());
            if (rendererType != null && typeof(WebViewRenderer).IsAssignableFrom(rendererType))
            {
                var renderer = (WebViewRenderer)Activator.CreateInstance(rendererType, global::Android.App.Application.CurrentActivity);
                Renderers[webView] = renderer;
                renderer.SetElement(webView);
            }
            webView.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == WebView.SourceProperty.PropertyName && Loaded.Contains(webView))
                    LoadSource(webView);
            };
            LoadSource(webView);
        }

        private static void LoadSource(WebView webView)
        {
            if (webView.Source is UrlWebViewSource url && !string.IsNullOrEmpty(url.Url))
                Navigate(webView, url.Url, false);
            else if (webView.Source is HtmlWebViewSource html)
                ((IWebViewController)webView).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, html, html.BaseUrl, WebNavigationResult.Success));
        }

        /// <summary>
        /// The web view's page asks for a file (a file input tapped): the chrome client its
        /// renderer set answers; what the page gets is printed.
        /// </summary>
        private static void ChooseFile(WebView webView)
        {
            var control = Renderers.TryGetValue(webView, out var renderer) ? renderer.Control : null;
            if (control?.WebChromeClient?.OnShowFileChooser(control, new PageFileInput(), null) != true)
                Print("(the page's file input does nothing: no chrome client answers it)");
        }

        /// <summary>
        /// Android's back button: the top page (modal, else the main page) handles it first; else a
        /// modal page or a pushed page closes; on the first page the app goes to the background.
        /// </summary>
        private static void Back()
        {
            var app = Application.Current;
            var modal = app.NavigationProxy.ModalStack.LastOrDefault();
            if ((modal ?? app.MainPage).SendBackButtonPressed())
                return;
            if (modal != null)
                app.MainPage.Navigation.PopModalAsync();
            else if (app.MainPage is NavigationPage navigation && navigation.StackDepth > 1)
                navigation.PopAsync();
            else
            {
                Print("(back on the first page: the app goes to the background; type resume)");
                global::Android.App.Application.CurrentActivity?.Pause();
            }
        }

        private static void Answer(string answer)
        {
            if (Prompts.Count == 0)
                throw new ArgumentException("Nothing asks for an answer.");
            var prompt = Prompts[0];
            if (!prompt.Take(answer.Trim()))
                throw new ArgumentException("Answer one of the choices in [ ].");
            Prompts.Remove(prompt);
        }

        private static void Ask(string text, Func<string, bool> take)
        {
            LastQuestion = text;
            Prompts.Add(new Prompt { Text = text, Take = take });
        }

        /// <summary>
        /// Asks on the main loop and gives the answer as a task.
        /// </summary>
        private static Task<T> Answered<T>(string text, Func<string, TaskCompletionSource<T>, bool> take)
        {
            var result = new TaskCompletionSource<T>();
            MainLoop.Instance.Post(_ => Ask(text, answer => take(answer, result)), null);
            return result.Task;
        }

        private static bool Done(Action answer)
        {
            answer();
            return true;
        }

        private static bool Is(string answer, string choice) => choice != null && string.Equals(answer, choice, StringComparison.OrdinalIgnoreCase);

        private static string Buttons(params string[] buttons) => string.Concat(buttons.Where(b => b != null).Select(b => " [" + b + "]"));

        private static string Quote(string text) => "\"" + text + "\"";

        /// <summary>
        /// "key=value key2=some text": each key with the text up to the next key.
        /// </summary>
        private static Dictionary<string, string> Pairs(string line)
        {
            var pairs = new Dictionary<string, string>();
            foreach (System.Text.RegularExpressions.Match match in System.Text.RegularExpressions.Regex.Matches(line, @"(\w+)=(.*?)(?=\s+\w+=|$)"))
                pairs[match.Groups[1].Value] = match.Groups[2].Value;
            return pairs;
        }

        /// <summary>
        /// What each number stands for (its element and label, without the value it holds).
        /// </summary>
        private static List<string> Numbers(string screen) =>
            screen.Split('\n').Where(line => line.TrimStart().StartsWith("["))
                .Select(line => (line.Contains(" = ") ? line.Substring(0, line.IndexOf(" = ")) : line.TrimEnd()).Replace(" (disabled)", "")).ToList();

        private static string First(string line, out string rest)
        {
            int space = line.IndexOf(' ');
            rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            return space < 0 ? line : line.Substring(0, space);
        }

        private static void Print(string line)
        {
            Out.WriteLine(line);
            Out.Flush();
        }
        #endregion

        /// <summary>
        /// The page's file input: it gets the files the chrome client gives it.
        /// </summary>
        private class PageFileInput : Java.Lang.Object, global::Android.Webkit.IValueCallback
        {
            public void OnReceiveValue(Java.Lang.Object value)
            {
                var files = (value as global::Android.Runtime.JavaArray<Java.Lang.Object>)?.Items;
                Print("The page's file input gets: " + (files == null || files.Length == 0 ? "no file" : string.Join(", ", files.Select(f => f.ToString()))));
            }
        }

        private class Prompt
        {
            public string Text;
            public Func<string, bool> Take;
        }
    }
}
