// Stand-in for the Android Forms renderer/platform (Xamarin.Forms.Platform.Android): Forms.Init and
// the activity's LoadApplication for a text console. The app starts on a main (UI) thread; the shown
// page gets Appearing and the one it replaces Disappearing, as the renderers send them; DisplayAlert,
// DisplayActionSheet and DisplayPromptAsync open dialogs as the platform's MessagingCenter subscriber
// does; the screen is printed as text and typed commands stand in for the touches and keys.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ConsoleForms
{
    public static class ConsolePlatform
    {
        public const string Help = "commands: tap <text> | item <text> | type <field> = <text> | enter <field> | pick <picker> = <item> | toggle <switch> | check <checkbox> | back | menu | tab <title> | scan <text> | show | wait <ms> | quit";

        private static readonly object gate = new object();
        private static readonly object subscriber = new object();
        private static readonly List<object> dialogs = new List<object>();
        private static MainThread main;
        private static List<Page> shown = new List<Page>();
        private static volatile bool quit;
        private static Task background;

        /// <summary>Forms.Init: the platform services, a phone idiom and the dialogs' subscriptions; a second call does nothing.</summary>
        public static void Init()
        {
            lock (gate)
            {
                if (main != null)
                {
                    return;
                }
                main = new MainThread { AfterWork = UpdateShown };
                Device.PlatformServices = new PlatformServices(main);
                Device.Info = new PhoneInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (_, args) => Open(args));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (_, args) => Open(args));
                MessagingCenter.Subscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName, (_, args) => Open(new Prompt { Args = args, Text = args.InitialValue }));
                // A popup pushed or popped from any thread: look at the screen again on the main thread.
                PopupNavigation.StackChanged += (sender, e) => main.Post(_ => { }, null);
            }
        }

        /// <summary>LoadApplication: starts the app, then prints the screen and runs typed commands from Console.In until quit or the end of the input.</summary>
        public static void Run(Application app)
        {
            Start(app);
            Console.Out.Write(Screen());
            while (!quit)
            {
                Console.Out.Write("> ");
                string line = Console.In.ReadLine();
                if (line == null)
                {
                    break;
                }
                string output = Execute(line);
                if (!quit)
                {
                    Console.Out.Write(output);
                }
            }
        }

        /// <summary>Starts the app on the main thread (Application.SendStart) and waits for its start-up work to settle.</summary>
        public static void Start(Application app)
        {
            Init();
            quit = false;
            main.Invoke(() =>
            {
                // A new window: the dialogs and popups of an app run before are gone (Rg pops all on a new Init too).
                lock (dialogs)
                {
                    dialogs.Clear();
                }
                PopupNavigation.Instance.PopAllAsync(false);
                Application.Current = app;
                MainThread.Run(app.SendStart);
                return 0;
            });
            main.Settle(50, 3000);
        }

        /// <summary>The current screen as text.</summary>
        public static string Screen()
        {
            Init();
            return main.Invoke(() => Build().ToString());
        }

        /// <summary>Runs one command on the main thread; returns its reply, if any, and the screen once the UI work has settled.</summary>
        public static string Execute(string command)
        {
            Init();
            command = (command ?? "").Trim();
            int space = command.IndexOf(' ');
            string verb = (space < 0 ? command : command.Substring(0, space)).ToLowerInvariant();
            string arg = space < 0 ? "" : command.Substring(space + 1).Trim();
            string reply = null;
            if (verb == "quit")
            {
                quit = true;
                return "";
            }
            if (verb == "wait")
            {
                Thread.Sleep(int.TryParse(arg, out int ms) ? ms : 1000);
            }
            else
            {
                reply = main.Invoke(() => Command(verb, arg));
            }
            Interlocked.Exchange(ref background, null)?.Wait(3000);
            main.Settle(50, 3000);
            // A popup closed by the command is gone once its disappearing animation has run.
            long end = Environment.TickCount64 + 3000;
            while (PopupNavigation.IsDismissing && Environment.TickCount64 < end)
            {
                Thread.Sleep(10);
                main.Settle(50, 3000);
            }
            return (reply == null ? "" : reply + Environment.NewLine) + Screen();
        }

        internal static void Quit() => quit = true;

        /// <summary>Work of a device thread (a camera frame): Execute waits for it before the screen settles.</summary>
        internal static void InBackground(Action work) => background = Task.Run(() => MainThread.Run(work));

        internal static void CloseDialog()
        {
            lock (dialogs)
            {
                dialogs.RemoveAt(dialogs.Count - 1);
            }
        }

        /// <summary>The first of the keys lists that has a key equal to the query, else starting with it, else containing it (case-insensitive); -1 for none.</summary>
        internal static int Match(IList<string[]> keys, string query)
        {
            query = query.Trim();
            var tiers = new Func<string, bool>[]
            {
                k => k.Equals(query, StringComparison.OrdinalIgnoreCase),
                k => k.StartsWith(query, StringComparison.OrdinalIgnoreCase),
                k => k.Contains(query, StringComparison.OrdinalIgnoreCase),
            };
            foreach (Func<string, bool> tier in tiers)
            {
                for (int i = 0; i < keys.Count; i++)
                {
                    if (keys[i].Any(k => !string.IsNullOrEmpty(k) && tier(k.Trim())))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        private static void Open(object dialog)
        {
            lock (dialogs)
            {
                dialogs.Add(dialog);
            }
        }

        private static ScreenText Build()
        {
            lock (dialogs)
            {
                return ScreenText.Build(Application.Current, dialogs.LastOrDefault());
            }
        }

        /// <summary>After each piece of UI work: pages that came into view are rendered (platform enabled) and appear, those gone disappear.</summary>
        private static void UpdateShown()
        {
            foreach (PopupPage popup in PopupNavigation.Instance.PopupStack)
            {
                popup.IsPlatformEnabled = true;
            }
            for (int round = 0; round < 10; round++)
            {
                List<Page> now = ScreenText.ShownPages(Application.Current, false);
                if (now.SequenceEqual(shown))
                {
                    return;
                }
                List<Page> old = shown;
                shown = now;
                foreach (Page page in Enumerable.Reverse(old).Where(p => !now.Contains(p)))
                {
                    MainThread.Run(page.SendDisappearing);
                }
                var added = now.Where(p => !old.Contains(p)).ToList();
                added.ForEach(p => p.IsPlatformEnabled = true);
                foreach (Page page in added)
                {
                    MainThread.Run(page.SendAppearing);
                }
            }
        }

        private static string Command(string verb, string arg)
        {
            string field = arg, value = null;
            int equals = arg.IndexOf('=');
            if (equals >= 0)
            {
                field = arg.Substring(0, equals).Trim();
                value = arg.Substring(equals + 1).Trim();
            }
            try
            {
                switch (verb)
                {
                    case "":
                    case "show": return null;
                    case "tap": return Reach(arg, null, "tap", "tab", "item");
                    case "item": return Reach(arg, null, "item");
                    case "type": return Reach(field, value ?? "", "field");
                    case "enter": return Reach(arg, null, "enter");
                    case "pick": return Reach(field, value, "picker");
                    case "toggle": return Reach(arg, null, "switch");
                    case "check": return Reach(arg, null, "check");
                    case "tab": return Reach(arg, null, "tab");
                    case "scan": return Reach("", arg, "scanner");
                    case "back": return Back();
                    case "menu":
                        FlyoutPage flyout = ScreenText.ShownPages(Application.Current, false).OfType<FlyoutPage>().LastOrDefault();
                        if (flyout == null)
                        {
                            return "(no menu here)";
                        }
                        flyout.IsPresented = true;
                        return null;
                    default: return Help;
                }
            }
            catch (Exception e)
            {
                MainThread.Report(e);
                return null;
            }
        }

        private static string Reach(string query, string value, params string[] kinds)
        {
            // A tab is reached by "tap" only when nothing on the page goes by the same text (a button "Calls" beside the tab "Calls").
            List<Target> targets = Build().Targets.Where(t => kinds.Contains(t.Kind)).OrderBy(t => t.Kind == "tab").ToList();
            int index = Match(targets.Select(t => t.Keys).ToList(), query);
            return index < 0 ? "(not found: " + query + ")" : targets[index].Do(value);
        }

        /// <summary>The back key: an open dialog is cancelled, else the top popup closes unless it handles the key
        /// (as Rg's Android platform does), else the page in front gets it and a modal page not handling it is popped.</summary>
        private static string Back()
        {
            object dialog;
            lock (dialogs)
            {
                dialog = dialogs.LastOrDefault();
            }
            if (dialog != null)
            {
                CloseDialog();
                switch (dialog)
                {
                    case AlertArguments alert: alert.SetResult(false); break;
                    case ActionSheetArguments sheet: sheet.SetResult(null); break;
                    case Prompt prompt: prompt.Args.SetResult(null); break;
                }
                return null;
            }
            PopupPage popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null)
            {
                if (!popup.SendBackButtonPressed())
                {
                    PopupNavigation.Instance.RemovePageAsync(popup);
                }
                return null;
            }
            Page mainPage = Application.Current?.MainPage;
            if (mainPage == null)
            {
                return "(no page)";
            }
            IReadOnlyList<Page> modals = mainPage.Navigation.ModalStack;
            Page front = modals.Count > 0 ? modals[modals.Count - 1] : mainPage;
            // Back leaves the app only from a first page: no navigation shown has a page to go back to.
            bool firstPage = ScreenText.ShownPages(Application.Current, true).OfType<NavigationPage>().All(n => n.Navigation.NavigationStack.Count < 2);
            if (front.SendBackButtonPressed())
            {
                return null;
            }
            if (modals.Count > 0)
            {
                mainPage.Navigation.PopModalAsync();
                return null;
            }
            return firstPage ? "(first page: back would leave the app)" : null;
        }
    }

    /// <summary>An open DisplayPromptAsync dialog and the text typed into it.</summary>
    internal sealed class Prompt
    {
        public PromptArguments Args;
        public string Text;
    }
}
