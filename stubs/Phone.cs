// Stand-in for the Android phone and MAUI's platform layer (net10.0 target only). It puts in its own
// device services and main thread, starts the app through MauiProgram, shows what the app shows as
// lines on standard output (kept in Lines for tests) and takes one command a line.
using System.Collections;
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;

namespace QuateVio
{
    public static class Phone
    {
        public static readonly List<string> Lines = new();
        static readonly Dictionary<string, object?> saved = new();
        static bool landscape, offline, noMail, closed;
        static Looper looper = null!;
        static Device device = null!;
        static Application app = null!;
        internal static (Action? Action, DateTime Until) Snackbar;

        public static void Main()
        {
            Start();
            for (string? line; !closed && (line = Console.ReadLine()) != null;)
            {
                Run(line);
            }
        }

        public static void Show(string line)
        {
            lock (Lines)
            {
                Lines.Add(line);
            }
            Console.WriteLine(line);
        }

        /// <summary>A new phone: portrait, online over WiFi, with a mail app, nothing saved.</summary>
        public static void Start()
        {
            // The app's delays, timers and animations run on the thread pool while callers of Run
            // block in their waits: keep threads to spare so that none of them is held up.
            ThreadPool.SetMinThreads(16, 16);
            saved.Clear();
            landscape = offline = noMail = closed = false;
            lock (Lines)
            {
                Lines.Clear();
            }
            Launch();
        }

        static void Launch()
        {
            looper?.Quit();
            looper = new Looper();
            device = new Device();
            DispatcherProvider.SetCurrent(looper);
            foreach (var essential in new[] { typeof(Preferences), typeof(DeviceDisplay), typeof(Connectivity), typeof(Browser), typeof(Email), typeof(Share) })
            {
                // The essentials take a device's implementation only through an internal setter.
                var flags = BindingFlags.Static | BindingFlags.NonPublic;
                (essential.GetMethod("SetDefault", flags) ?? essential.GetMethod("SetCurrent", flags))!.Invoke(null, [device]);
            }
            looper.Invoke(() =>
            {
                var mauiApp = MauiProgram.CreateMauiApp();
                var context = new MauiContext(new Services(mauiApp.Services));
                app = (Application)mauiApp.Services.GetRequiredService<IApplication>();
                app.RequestedThemeChanged += (s, e) => Show("theme: " + e.RequestedTheme);
                Attach(app, new Host(), context);
                var window = (Window)((IApplication)app).CreateWindow(new ActivationState(context));
                Attach(window, new Host(), context);
                var shell = (Shell)window.Page!;
                Attach(shell, new ViewHost(), context);
                var page = ((IShellContentController)shell.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();
                Attach(page, new ViewHost(), context);
                foreach (var carousel in page.GetVisualTreeDescendants().OfType<CarouselView>())
                {
                    // A carousel scrolls only with a renderer: the phone's moves the position.
                    Attach(carousel, new ViewHost(), context);
                    // Scroll requests jump straight to the index, ignoring the animation flag and
                    // scroll position that a real renderer honours.
                    carousel.ScrollToRequested += (s, e) =>
                    {
                        carousel.Position = e.Index;
                        Show($"carousel: {carousel.StyleId} at {e.Index}");
                    };
                }
            });
        }

        static void Attach(Element element, IElementHandler handler, IMauiContext context)
        {
            handler.SetMauiContext(context);
            element.Handler = handler;
        }

        public static void Run(string line)
        {
            var words = line.Trim().Split(' ', 2);
            var arg = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                case "wait":
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(arg, CultureInfo.InvariantCulture)));
                    break;
                case "restart":
                    Launch();
                    break;
                default:
                    looper.Invoke(() => Do(words[0], arg));
                    break;
            }
        }

        static void Do(string command, string arg)
        {
            var parts = arg.Split(' ', 2);
            var target = Find(parts[0]);
            switch (command)
            {
                case "tap" or "slide" or "pick" when !Shown(target):
                    Show($"phone: {parts[0]} is not on the screen");
                    break;
                case "tap" when target is IButtonController button:
                    button.SendPressed();
                    button.SendClicked();
                    button.SendReleased();
                    break;
                case "tap" when target is View view:
                    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                    {
                        typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(tap, [view, null]);
                    }
                    break;
                case "slide" when target is Slider slider:
                    ((ISliderController)slider).SendDragStarted();
                    slider.Value = double.Parse(parts[1], CultureInfo.InvariantCulture);
                    ((ISliderController)slider).SendDragCompleted();
                    break;
                case "pick" when target is SelectableItemsView list:
                    list.SelectedItem = ((IEnumerable)list.ItemsSource).Cast<object>().First(item => item.ToString() == parts[1]);
                    break;
                case "pinch":
                    var pinched = Page!.GetVisualTreeDescendants().OfType<View>().First(v => v.GestureRecognizers.Any(g => g is PinchGestureRecognizer));
                    var pinch = pinched.GestureRecognizers.OfType<IPinchGestureController>().First();
                    pinch.SendPinchStarted(pinched, Point.Zero);
                    pinch.SendPinch(pinched, double.Parse(arg, CultureInfo.InvariantCulture), Point.Zero);
                    pinch.SendPinchEnded(pinched);
                    break;
                case "web":
                    var web = Page!.GetVisualTreeDescendants().OfType<WebView>().First();
                    ((IWebViewController)web).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = arg }, arg, WebNavigationResult.Success));
                    break;
                case "rotate":
                    Turn(!landscape);
                    break;
                case "offline":
                case "online":
                    offline = command == "offline";
                    device.Switched();
                    break;
                case "nomail":
                    noMail = true;
                    break;
                case "back":
                    Shell.Current.SendBackButtonPressed();
                    break;
                case "action" when Snackbar.Until > DateTime.Now:
                    Snackbar.Action?.Invoke();
                    Snackbar = default;
                    break;
                case "look" when arg == "shell":
                    Show($"shell: flyout {(Shell.Current.FlyoutIsPresented ? "open" : "closed")}, theme {app.RequestedTheme}, page {Page!.BackgroundColor.ToArgbHex(true)}");
                    break;
                case "look" when target is not null:
                    Show($"{arg}: {Describe(target)}");
                    break;
                default:
                    Show($"phone: cannot {command} {arg}");
                    break;
            }
        }

        /// <summary>The control of that x:Name on the flyout or the page.</summary>
        public static Element? Find(string name) => name == "" ? null : Shell.Current.FindByName(name) as Element ?? Page?.FindByName(name) as Element;

        static bool Shown(Element? element) => element is not (null or VisualElement { IsVisible: false }) && (element.Parent is null || Shown(element.Parent));

        static Page? Page => ((IShellContentController)Shell.Current.CurrentItem.CurrentItem.CurrentItem).Page;

        static string Describe(Element element) => string.Join(", ",
            from name in new[] { "Text", "Source", "IsVisible", "BackgroundColor", "Value", "Progress", "Position", "Aspect", "CurrentState", "Volume", "ShouldMute", "RowDefinitions" }
            let property = element.GetType().GetProperty(name)
            where property is not null
            let value = property.GetValue(element)
            where value is not (null or RowDefinitionCollection { Count: 0 }) || name == "Source"
            select name + " " + value switch
            {
                FileImageSource file => file.File,
                UrlWebViewSource url => url.Url,
                Color color => color.ToArgbHex(true),
                RowDefinitionCollection rows => string.Join(" ", rows.Select(row => row.Height.IsAuto ? "Auto" : Format(row.Height.Value) + "*")),
                null => "none",
                _ => Format(value)
            });

        internal static void Turn(bool toLandscape)
        {
            landscape = toLandscape;
            Show("display: " + device.MainDisplayInfo.Orientation);
            device.Turned();
        }

        static string Format(object? value) => Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";

        /// <summary>The phone's main thread: runs what is posted to it, one at a time.</summary>
        class Looper : SynchronizationContext, IDispatcher, IDispatcherProvider
        {
            readonly BlockingCollection<Action> queue = new();
            volatile bool quit;
            readonly Thread thread;

            public Looper()
            {
                thread = new Thread(Loop) { IsBackground = true };
                thread.Start();
            }

            void Loop()
            {
                SetSynchronizationContext(this);
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    if (quit)
                    {
                        return;
                    }
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Show("error: " + e);
                    }
                }
            }

            public void Quit()
            {
                quit = true;
                queue.CompleteAdding();
            }

            public override void Post(SendOrPostCallback callback, object? state)
            {
                try
                {
                    queue.Add(() => callback(state));
                }
                catch (InvalidOperationException)
                {
                    // The app was closed: what it still posts is dropped.
                }
            }

            public void Invoke(Action action)
            {
                using var done = new ManualResetEventSlim();
                Post(_ =>
                {
                    try
                    {
                        action();
                    }
                    finally
                    {
                        done.Set();
                    }
                }, null);
                done.Wait();
            }

            public bool IsDispatchRequired => Thread.CurrentThread != thread;

            /// <summary>
            /// Returns true even when Post drops the action after Quit, unlike MAUI's Android
            /// dispatcher, which returns false when it cannot post.
            /// </summary>
            public bool Dispatch(Action action)
            {
                Post(_ => action(), null);
                return true;
            }

            public bool DispatchDelayed(TimeSpan delay, Action action)
            {
                Task.Delay(delay).ContinueWith(_ => Dispatch(action));
                return true;
            }

            public IDispatcherTimer CreateTimer() => new Clock(this);

            public IDispatcher? GetForCurrentThread() => IsDispatchRequired ? null : this;
        }

        class Clock(Looper looper) : IDispatcherTimer
        {
            Timer? timer;

            public TimeSpan Interval { get; set; }

            public bool IsRepeating { get; set; } = true;

            public bool IsRunning => timer is not null;

            public event EventHandler? Tick;

            public void Start() => timer ??= new Timer(_ => looper.Dispatch(() =>
            {
                if (!IsRepeating)
                {
                    Stop();
                }
                Tick?.Invoke(this, EventArgs.Empty);
            }), null, Interval, Interval);

            public void Stop()
            {
                timer?.Dispose();
                timer = null;
            }
        }

        /// <summary>The app's services, and the alert dialog the phone shows.</summary>
        class Services(IServiceProvider services) : IKeyedServiceProvider
        {
            public object? GetService(Type type) => services.GetService(type);

            public object? GetKeyedService(Type type, object? key) =>
                key is "Microsoft.Maui.Controls.DisplayAlert" ? new Func<Page, AlertArguments, Task<bool>>(Alert) : ((IKeyedServiceProvider)services).GetKeyedService(type, key);

            public object GetRequiredKeyedService(Type type, object? key) => GetKeyedService(type, key) ?? throw new InvalidOperationException($"No {type} for {key}");

            /// <summary>
            /// Shows no dialog and at once answers false, as if Cancel were pressed, whereas MAUI
            /// waits for the user's choice.
            /// </summary>
            static Task<bool> Alert(Page page, AlertArguments alert)
            {
                Show($"alert: {alert.Title}: {alert.Message} [{alert.Cancel}]");
                return Task.FromResult(false);
            }
        }

        /// <summary>Gives the app and its window a MauiContext, and closes the app when asked.</summary>
        class Host() : ElementHandler<IElement, object>(new PropertyMapper<IElement, Host>(), new CommandMapper<IElement, Host>
        {
            [nameof(IApplication.CloseWindow)] = (handler, element, window) =>
            {
                closed = true;
                Show("app closed");
            }
        })
        {
            protected override object CreatePlatformElement() => new();
        }

        /// <summary>Makes a page able to show alerts, and a carousel able to scroll.</summary>
        class ViewHost() : ViewHandler<IView, object>(new PropertyMapper<IView, ViewHost>())
        {
            protected override object CreatePlatformView() => new();
        }

        /// <summary>The phone's own storage, display, network, browser, mail app and share sheet.</summary>
        class Device : IPreferences, IDeviceDisplay, IConnectivity, IBrowser, IEmail, IShare
        {
            bool keepScreenOn;

            /// <summary>
            /// These preference calls all ignore sharedName and use one store, unlike MAUI, where
            /// each shared name keeps separate preferences.
            /// </summary>
            public bool ContainsKey(string key, string? sharedName = null) => saved.ContainsKey(key);

            public void Remove(string key, string? sharedName = null) => saved.Remove(key);

            public void Clear(string? sharedName = null) => saved.Clear();

            /// <summary>
            /// Any value type is stored, unlike MAUI, which throws NotSupportedException for types
            /// Preferences does not support.
            /// </summary>
            public void Set<T>(string key, T value, string? sharedName = null)
            {
                saved[key] = value;
                Show($"saved: {key} = {Format(value)}");
            }

            public T Get<T>(string key, T defaultValue, string? sharedName = null) => saved.TryGetValue(key, out var value) ? (T)value! : defaultValue;

            public bool KeepScreenOn
            {
                get => keepScreenOn;
                set
                {
                    keepScreenOn = value;
                    Show("screen kept on: " + value);
                }
            }

            /// <summary>
            /// Only these two fixed displays exist, and landscape is always a quarter turn to
            /// Rotation90, where a real device may also report Rotation270.
            /// </summary>
            public DisplayInfo MainDisplayInfo => landscape
                ? new DisplayInfo(1920, 1080, 3, DisplayOrientation.Landscape, DisplayRotation.Rotation90)
                : new DisplayInfo(1080, 1920, 3, DisplayOrientation.Portrait, DisplayRotation.Rotation0);

            public event EventHandler<DisplayInfoChangedEventArgs>? MainDisplayInfoChanged;

            public void Turned() => MainDisplayInfoChanged?.Invoke(this, new DisplayInfoChangedEventArgs(MainDisplayInfo));

            public IEnumerable<ConnectionProfile> ConnectionProfiles => offline ? [] : [ConnectionProfile.WiFi];

            public NetworkAccess NetworkAccess => offline ? NetworkAccess.None : NetworkAccess.Internet;

            public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged;

            public void Switched() => ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles));

            /// <summary>
            /// Opens nothing and always reports success, whereas MAUI returns whether the browser
            /// was launched.
            /// </summary>
            public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
            {
                Show("browser: " + uri.OriginalString);
                return Task.FromResult(true);
            }

            public bool IsComposeSupported => !noMail;

            /// <summary>
            /// Composes even when noMail makes IsComposeSupported false, unlike MAUI, which throws
            /// FeatureNotSupportedException then.
            /// </summary>
            public Task ComposeAsync(EmailMessage? message)
            {
                Show($"email: to {string.Join(", ", message?.To ?? [])}, subject \"{message?.Subject}\", body \"{message?.Body}\"");
                return Task.CompletedTask;
            }

            public Task RequestAsync(ShareTextRequest request)
            {
                Show($"share: {request.Title}: {request.Uri}");
                return Task.CompletedTask;
            }

            /// <summary>
            /// File shares throw NotSupportedException here, unlike MAUI, which hands the files to
            /// the share sheet.
            /// </summary>
            public Task RequestAsync(ShareFileRequest request) => throw new NotSupportedException();

            public Task RequestAsync(ShareMultipleFilesRequest request) => throw new NotSupportedException();
        }
    }
}
