// Stand-in for the phone platform, not the real platform: there is no phone and no Xamarin.Forms
// platform (Android renderers, Forms.Init) here, so this class does the little that Forms.Init and
// a renderer do, so the app's pages can run headless in a console, driven by tests or by the
// user's lines on standard input.

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TodoREST.Phone
{
    public static class Phone
    {
        // Every alert shown, as "title|message".
        public static List<string> Alerts = new List<string>();

        // Answers for two-button alerts (true = accept); when empty the answer is true.
        public static Queue<bool> AlertAnswers = new Queue<bool>();

        // Where Application.Properties are kept between App instances.
        static string PropertiesPath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TodoREST.properties.json");

        static readonly TimeSpan IdleTimeout = TimeSpan.FromSeconds(30);
        static readonly object AlertSubscriber = new object();
        static readonly Dictionary<Page, Page> ShownChild = new Dictionary<Page, Page>();

        // What the user can act on in the screen last written, numbered from 1: each takes the
        // text typed after its number, or null for a tap.
        static readonly List<Action<string>> Targets = new List<Action<string>>();
        static UiLoop loop;
        static Application app;
        static Page shownMain;
        static bool screenChanged;

        // What Forms.Init does: platform services, device info, system resources, properties store.
        public static void Install()
        {
            loop = new UiLoop();
            loop.Enter();
            Device.PlatformServices = new PlatformServices();
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, PropertiesStore>();

            Alerts = new List<string>();
            AlertAnswers = new Queue<bool>();
            if (app != null)
            {
                app.PropertyChanged -= OnAppPropertyChanged;
            }
            app = null;
            shownMain = null;
            screenChanged = false;
            foreach (Page container in ShownChild.Keys)
            {
                container.PropertyChanged -= OnContainerPropertyChanged;
            }
            ShownChild.Clear();

            MessagingCenter.Unsubscribe<Page, AlertArguments>(AlertSubscriber, Page.AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(AlertSubscriber, Page.AlertSignalName, OnAlert);
        }

        // What a renderer does: show the main page, start the app, follow page changes.
        public static void Start(Application application)
        {
            Run(() =>
            {
                if (app != null)
                {
                    app.PropertyChanged -= OnAppPropertyChanged;
                }
                app = application;
                app.PropertyChanged += OnAppPropertyChanged;
                shownMain = app.MainPage;
                Prepare(shownMain);
                app.SendStart();
                shownMain?.SendAppearing();
                screenChanged = true;
            });
        }

        // The page the user sees.
        public static Page CurrentPage
        {
            get
            {
                Page page = app?.MainPage;
                while (page is IPageContainer<Page> container && container.CurrentPage != null)
                {
                    page = container.CurrentPage;
                }
                return page;
            }
        }

        // Runs action on the UI thread, then runs until idle.
        public static void Run(Action action)
        {
            loop.Enter();
            action();
            RunUntilIdle();
        }

        // Runs queued work until none is left and no async void handler is still running.
        public static void RunUntilIdle()
        {
            loop.Enter();
            loop.RunUntilIdle(IdleTimeout);
            WriteScreenIfChanged();
        }

        // What the phone hands to the app from its user: one action a line, read when the app is
        // idle, then the screen is written again. It ends with the input.
        //   N          taps thing N of the screen
        //   N text     types text into thing N (entry, editor), or picks, sets a date (yyyy-MM-dd),
        //              a time (HH:mm) or a stepper's value
        //   back       the phone's back button
        //   no         answers No to the next question (else its accept button is taken)
        //   notify text  a push message from the notification service
        public static void RunInput(TextReader input)
        {
            loop.Enter();
            for (string line; (line = input.ReadLine()) != null;)
            {
                if (Console.IsInputRedirected)
                {
                    Console.WriteLine("> " + line);
                }
                string action = line.Trim();
                loop.Post(_ => Act(action), null);
                screenChanged = true;
                loop.RunUntilIdle(Timeout.InfiniteTimeSpan);
                WriteScreenIfChanged();
            }
        }

        static void Act(string line)
        {
            int space = line.IndexOf(' ');
            string word = space < 0 ? line : line.Substring(0, space);
            string text = space < 0 ? null : line.Substring(space + 1).Trim();
            if (line == "back")
            {
                app.MainPage?.SendBackButtonPressed();
            }
            else if (line == "no")
            {
                AlertAnswers.Enqueue(false);
            }
            else if (word == "notify" && text != null)
            {
                MessagingCenter.Send<object, string>(app, "NotificationMessagingCenterKey", text);
            }
            else if (int.TryParse(word, out int number) && number >= 1 && number <= Targets.Count)
            {
                try
                {
                    Targets[number - 1](text);
                }
                catch (Exception e) when (e is FormatException || e is ArgumentNullException)
                {
                    Console.WriteLine("[?] " + line + ": " + e.Message);
                }
            }
            else if (line != "")
            {
                Console.WriteLine("[?] " + line + ": not an action (N, N text, back, no, notify text)");
            }
        }

        static string Number(Action<string> act)
        {
            Targets.Add(act);
            return "#" + Targets.Count + " ";
        }

        // A disabled view takes no action and gets no number.
        static string Number(VisualElement view, Action<string> act)
        {
            return view.IsEnabled ? Number(act) : "";
        }

        static void OnAlert(Page page, AlertArguments args)
        {
            if (Thread.CurrentThread != loop.Thread)
            {
                loop.Post(_ => OnAlert(page, args), null);
                return;
            }
            bool twoButtons = args.Accept != null;
            // No alert waits for a user here. A one-button alert is dismissed at once, and a
            // two-button one takes the next queued answer, or accept when the queue is empty. On a
            // device, DisplayAlert waits for a tap.
            bool answer = !twoButtons || AlertAnswers.Count == 0 || AlertAnswers.Dequeue();
            Alerts.Add(args.Title + "|" + args.Message);
            string buttons = twoButtons ? args.Accept + "/" + args.Cancel : args.Cancel;
            string chosen = twoButtons && !answer ? args.Cancel : (args.Accept ?? args.Cancel);
            Console.WriteLine("[alert] " + args.Title + ": " + args.Message + " [" + buttons + "] -> " + chosen);
            // The user taps a button a little later, not inside DisplayAlert.
            loop.Post(_ => args.SetResult(answer), null);
        }

        static void OnAppPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Application.MainPage) || app.MainPage == shownMain)
            {
                return;
            }
            Page old = shownMain;
            Page now = app.MainPage;
            shownMain = now;
            Prepare(now);
            Switch(old, now);
        }

        // A NavigationPage pushed or popped, or a TabbedPage switched tabs.
        static void OnContainerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(NavigationPage.CurrentPage))
            {
                return;
            }
            var container = (Page)sender;
            Page old = ShownChild[container];
            Page now = ((IPageContainer<Page>)container).CurrentPage;
            if (now == old)
            {
                return;
            }
            ShownChild[container] = now;
            if (now != null)
            {
                Prepare(now);
            }
            if (IsOnScreen(container))
            {
                Switch(old, now);
            }
        }

        // Like a renderer, the old page disappears and the new one appears after the change.
        // Page.SendAppearing/SendDisappearing pass on to a container's current page themselves.
        static void Switch(Page old, Page now)
        {
            screenChanged = true;
            loop.Post(_ =>
            {
                old?.SendDisappearing();
                now?.SendAppearing();
            }, null);
        }

        // Gives the page and the pages in it a "renderer": enables them and follows their navigation.
        static void Prepare(Page page)
        {
            if (page == null)
            {
                return;
            }
            page.IsPlatformEnabled = true;
            if (page is IPageContainer<Page> container && !ShownChild.ContainsKey(page))
            {
                ShownChild[page] = container.CurrentPage;
                page.PropertyChanged += OnContainerPropertyChanged;
            }
            foreach (Page child in page.LogicalChildren.OfType<Page>().ToList())
            {
                Prepare(child);
            }
        }

        static bool IsOnScreen(Page page)
        {
            for (Page shown = app?.MainPage; shown != null; shown = (shown as IPageContainer<Page>)?.CurrentPage)
            {
                if (shown == page)
                {
                    return true;
                }
            }
            return false;
        }

        static void WriteScreenIfChanged()
        {
            Page page = CurrentPage;
            if (!screenChanged || page == null)
            {
                return;
            }
            screenChanged = false;
            Targets.Clear();
            Console.WriteLine("=== " + page.Title + " ===");
            if (app.MainPage is TabbedPage tabs)
            {
                Console.WriteLine("tabs: " + string.Join(" | ", tabs.Children.Select(t => Number(_ => tabs.CurrentPage = t) + (t == tabs.CurrentPage ? "*" + t.Title + "*" : t.Title))));
            }
            if (page.ToolbarItems.Count > 0)
            {
                Console.WriteLine("toolbar: " + string.Join(", ", page.ToolbarItems.Select(t => (t.IsEnabled ? Number(_ => ((IMenuItemController)t).Activate()) : "")
                    + (string.IsNullOrEmpty(t.Text) ? (t.IconImageSource as FileImageSource)?.File : t.Text))));
            }
            var lines = new List<string>();
            Write(page, lines);
            lines.ForEach(Console.WriteLine);
        }

        // Labels as text, entries as [text] (an empty one as [_placeholder_]), buttons as (text),
        // pickers as <choice>, images as {file}, a grid's row and a list's row on one line; what
        // the user can act on gets its number in front, a tapped label with a colour of its own
        // (a marked day) is written as *text*.
        static void Write(Element element, List<string> parts)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            var view = element as View;
            var taps = view?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            string tap = taps?.Count > 0 ? Number(view, _ => taps.ForEach(x => x.SendTapped(view))) : "";
            int start = parts.Count;
            bool children = true;
            switch (element)
            {
                case Label label:
                    string content = label.FormattedText?.ToString() ?? label.Text;
                    Add(parts, tap != "" && label.BackgroundColor != Color.Default ? "*" + content + "*" : content);
                    break;
                case Image image:
                    Add(parts, (image.Source as FileImageSource)?.File is string file && file != "" ? "{" + file + "}" : null);
                    break;
                case InputView input:
                    string text = input.Text ?? "";
                    string placeholder = (input as Entry)?.Placeholder ?? (input as Editor)?.Placeholder;
                    string shown = text == "" ? (string.IsNullOrEmpty(placeholder) ? "" : "_" + placeholder + "_")
                        : (input as Entry)?.IsPassword == true ? new string('*', text.Length) : text;
                    parts.Add(Number(input, x => input.Text = x ?? "") + "[" + shown + "]");
                    break;
                case Button button:
                    parts.Add(Number(button, _ => button.SendClicked()) + "(" + (string.IsNullOrEmpty(button.Text) ? (button.ImageSource as FileImageSource)?.File : button.Text) + ")");
                    break;
                case ImageButton imageButton:
                    parts.Add(Number(imageButton, _ => ((IButtonController)imageButton).SendClicked()) + "(" + (imageButton.Source as FileImageSource)?.File + ")");
                    break;
                case Picker picker:
                    parts.Add(Number(picker, x => Pick(picker, x)) + "<" + (picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : picker.Title) + ">");
                    break;
                case DatePicker date:
                    parts.Add(Number(date, x => date.Date = DateTime.ParseExact(x, "yyyy-MM-dd", CultureInfo.InvariantCulture)) + "<" + date.Date.ToString(date.Format) + ">");
                    break;
                case TimePicker time:
                    parts.Add(Number(time, x => time.Time = TimeSpan.ParseExact(x, "hh\\:mm", CultureInfo.InvariantCulture)) + "<" + DateTime.Today.Add(time.Time).ToString(time.Format) + ">");
                    break;
                case Stepper stepper:
                    parts.Add(Number(stepper, x => stepper.Value = double.Parse(x, CultureInfo.InvariantCulture)) + "<- " + stepper.Value + " +>");
                    break;
                case CheckBox box:
                    parts.Add(Number(box, _ => box.IsChecked = !box.IsChecked) + (box.IsChecked ? "[x]" : "[ ]"));
                    break;
                case Switch toggle:
                    parts.Add(Number(toggle, _ => toggle.IsToggled = !toggle.IsToggled) + (toggle.IsToggled ? "[on]" : "[off]"));
                    break;
                case ListView list:
                    if (list.HeaderElement != null)
                    {
                        Write(list.HeaderElement, parts);
                    }
                    int index = 0;
                    foreach (Cell cell in list.TemplatedItems)
                    {
                        int row = index++;
                        string number = Number(list, _ => list.NotifyRowTapped(row, cell));
                        var rowParts = new List<string>();
                        if (cell is TextCell textCell)
                        {
                            Add(rowParts, textCell.Text);
                            Add(rowParts, textCell.Detail);
                        }
                        else if (cell is ViewCell viewCell)
                        {
                            Write(viewCell.View, rowParts);
                        }
                        parts.Add(number + string.Join("  ", rowParts));
                    }
                    children = false;
                    break;
                case Grid grid:
                    foreach (var row in grid.Children.GroupBy(Grid.GetRow).OrderBy(x => x.Key))
                    {
                        var rowParts = new List<string>();
                        foreach (View child in row.OrderBy(Grid.GetColumn))
                        {
                            Write(child, rowParts);
                        }
                        Add(parts, string.Join("  ", rowParts));
                    }
                    children = false;
                    break;
            }
            if (children)
            {
                foreach (Element child in element.LogicalChildren)
                {
                    Write(child, parts);
                }
            }
            if (tap != "")
            {
                if (parts.Count > start)
                {
                    parts[start] = tap + parts[start];
                }
                else
                {
                    parts.Add(tap + "-");
                }
            }
        }

        static void Add(List<string> parts, string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                parts.Add(text);
            }
        }

        // A tap opens the picker's list; a text picks the item shown with it.
        static void Pick(Picker picker, string text)
        {
            if (text == null)
            {
                Console.WriteLine("choices: " + string.Join(" | ", picker.Items));
            }
            else if (picker.Items.Contains(text))
            {
                picker.SelectedIndex = picker.Items.IndexOf(text);
            }
            else
            {
                Console.WriteLine("[?] " + text + ": not one of " + string.Join(" | ", picker.Items));
            }
        }

        // The UI thread: runs posted work one at a time on the thread that entered it, and counts
        // async void methods that are still running (they call OperationStarted/OperationCompleted).
        sealed class UiLoop : SynchronizationContext
        {
            readonly object gate = new object();
            readonly Queue<(SendOrPostCallback Callback, object State)> queue = new Queue<(SendOrPostCallback, object)>();
            int outstanding;

            public Thread Thread { get; private set; }

            public void Enter()
            {
                Thread = Thread.CurrentThread;
                SetSynchronizationContext(this);
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (gate)
                {
                    queue.Enqueue((d, state));
                    Monitor.PulseAll(gate);
                }
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == Thread)
                {
                    d(state);
                    return;
                }
                var done = new ManualResetEventSlim();
                Exception error = null;
                Post(s =>
                {
                    try
                    {
                        d(s);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                }, state);
                done.Wait();
                if (error != null)
                {
                    ExceptionDispatchInfo.Capture(error).Throw();
                }
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }

            public override void OperationStarted()
            {
                lock (gate)
                {
                    outstanding++;
                }
            }

            public override void OperationCompleted()
            {
                lock (gate)
                {
                    outstanding--;
                    Monitor.PulseAll(gate);
                }
            }

            // An exception from a callback (e.g. one rethrown for a failed async void) goes to the caller.
            public void RunUntilIdle(TimeSpan timeout)
            {
                DateTime deadline = timeout == Timeout.InfiniteTimeSpan ? DateTime.MaxValue : DateTime.UtcNow + timeout;
                while (true)
                {
                    (SendOrPostCallback Callback, object State) work;
                    lock (gate)
                    {
                        while (queue.Count == 0)
                        {
                            if (outstanding == 0)
                            {
                                return;
                            }
                            TimeSpan left = deadline - DateTime.UtcNow;
                            if (left <= TimeSpan.Zero)
                            {
                                throw new TimeoutException($"The UI loop was not idle after {timeout.TotalSeconds} s: {outstanding} async void handler(s) still running.");
                            }
                            Monitor.Wait(gate, left > TimeSpan.FromDays(1) ? TimeSpan.FromDays(1) : left);
                        }
                        work = queue.Dequeue();
                    }
                    work.Callback(work.State);
                }
            }
        }

        sealed class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => Thread.CurrentThread != loop.Thread;

            /// <summary>
            /// Always Light here, whereas Android reports whether the system is set to light or
            /// dark.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            /// <summary>
            /// Always reports Android, whatever system the process runs on.
            /// </summary>
            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action)
            {
                loop.Post(_ => action(), null);
            }

            public Ticker CreateTicker()
            {
                return new InstantTicker();
            }

            public Assembly[] GetAssemblies()
            {
                return AppDomain.CurrentDomain.GetAssemblies();
            }

            public string GetHash(string input)
            {
                using (MD5 md5 = MD5.Create())
                {
                    return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
                }
            }

            public string GetMD5Hash(string input)
            {
                return GetHash(input);
            }

            /// <summary>
            /// Returns fixed sizes and ignores targetElementType and useOldSizes, both of which the
            /// Android platform takes into account.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 12;
                    case NamedSize.Medium: return 16;
                    case NamedSize.Large: return 20;
                    case NamedSize.Header: return 24;
                    case NamedSize.Title: return 22;
                    case NamedSize.Subtitle: return 18;
                    case NamedSize.Caption: return 12;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name)
            {
                return Color.Default;
            }

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                return new HttpClient().GetStreamAsync(uri, cancellationToken);
            }

            public IIsolatedStorageFile GetUserStoreForApplication()
            {
                // Throws here, whereas the Android platform returns the app's isolated storage.
                throw new NotSupportedException("The phone stand-in has no isolated storage.");
            }

            public void OpenUriAction(Uri uri)
            {
                // The URI is only written to the console, whereas on Android it is handed to the
                // system to open.
                Console.WriteLine("[open] " + uri);
            }

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => BeginInvokeOnMainThread(() =>
                {
                    if (callback())
                    {
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    }
                    else
                    {
                        timer.Dispose();
                    }
                }), null, interval, Timeout.InfiniteTimeSpan);
            }

            public void QuitApplication()
            {
                Console.WriteLine("[quit]");
            }

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                // Every native view measures 100 by 40 whatever its content or constraints,
                // whereas a renderer measures the real control.
                return new SizeRequest(new Size(100, 40));
            }
        }

        // Animations finish at once.
        sealed class InstantTicker : Ticker
        {
            /// <summary>
            /// Each start sends the finish signal on the next loop turn, so an animation jumps to
            /// its end instead of running frame by frame as on a device.
            /// </summary>
            protected override void EnableTimer()
            {
                Device.BeginInvokeOnMainThread(SendFinish);
            }

            protected override void DisableTimer()
            {
            }
        }

        sealed class PhoneInfo : DeviceInfo
        {
            /// <summary>
            /// The screen size and scale are fixed for every run, whereas Android reports the
            /// device's own.
            /// </summary>
            public override Size PixelScreenSize => new Size(1080, 1920);

            public override Size ScaledScreenSize => new Size(360, 640);

            public override double ScalingFactor => 3;
        }

        sealed class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                // Returns an empty dictionary, so the Device.Styles keys find no style, whereas
                // Android supplies built-in styles for them.
                return new ResourceDictionary();
            }
        }

        // Application.Properties in a JSON file, read fresh for each new App.
        sealed class PropertiesStore : IDeserializer
        {
            static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

            /// <summary>
            /// Reads a JSON file in the local application data folder rather than Android's
            /// isolated storage. Values come back as JSON types (whole numbers as long), and with
            /// DateParseHandling None, dates come back as strings rather than DateTime.
            /// </summary>
            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                IDictionary<string, object> properties = null;
                if (File.Exists(PropertiesPath))
                {
                    properties = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(PropertiesPath), Settings);
                }
                return Task.FromResult(properties ?? new Dictionary<string, object>());
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                string folder = Path.GetDirectoryName(PropertiesPath);
                if (folder != "")
                {
                    Directory.CreateDirectory(folder);
                }
                File.WriteAllText(PropertiesPath, JsonConvert.SerializeObject(properties, Formatting.Indented));
                return Task.CompletedTask;
            }
        }
    }
}
