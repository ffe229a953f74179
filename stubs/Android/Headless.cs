// Stand-in for the phone's UI thread and the Forms platform behind Forms.Init/LoadApplication: platform services, pages shown, renderers made.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.Gms.Maps;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;

namespace Headless
{
	/// <summary>The main thread: posted work and timers run one at a time, in order, on the thread that runs the loop.</summary>
	public static class MainLoop
	{
		static readonly List<(DateTime Due, Action Work)> work = new List<(DateTime, Action)>();
		static readonly SynchronizationContext context = new LoopContext();
		static Thread thread;

		public static bool IsInvokeRequired => Thread.CurrentThread != thread;

		public static void Post(Action action, TimeSpan delay = default)
		{
			lock (work)
			{
				work.Add((DateTime.UtcNow + delay, action));
				Monitor.PulseAll(work);
			}
		}

		/// <summary>Lets time pass: work due within the span becomes due now.</summary>
		public static void Skip(TimeSpan span)
		{
			lock (work)
				for (var i = 0; i < work.Count; i++)
					work[i] = (work[i].Due - span, work[i].Work);
		}

		/// <summary>Drops all pending work, as a new process starts with none.</summary>
		internal static void Clear()
		{
			lock (work)
				work.Clear();
		}

		/// <summary>Runs the loop until done() holds (true) or the timeout passes (false).</summary>
		public static bool RunUntil(Func<bool> done, TimeSpan timeout) => Run(done, timeout, false);

		/// <summary>Runs the loop until no work is due now, or the timeout passes.</summary>
		public static bool RunIdle(TimeSpan timeout) => Run(() => false, timeout, true);

		static bool Run(Func<bool> done, TimeSpan timeout, bool untilIdle)
		{
			var previous = SynchronizationContext.Current;
			thread = Thread.CurrentThread;
			SynchronizationContext.SetSynchronizationContext(context);
			try
			{
				return Loop(done, DateTime.UtcNow + timeout, untilIdle);
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(previous);
			}
		}

		static bool Loop(Func<bool> done, DateTime end, bool untilIdle)
		{
			while (!done())
			{
				Action next = null;
				lock (work)
				{
					var now = DateTime.UtcNow;
					if (now >= end)
						return false;
					var i = -1;
					for (var j = 0; j < work.Count; j++)
						if (i < 0 || work[j].Due < work[i].Due)
							i = j;
					if (i >= 0 && work[i].Due <= now)
					{
						next = work[i].Work;
						work.RemoveAt(i);
					}
					else if (untilIdle)
						return true;
					else
					{
						var wake = i >= 0 && work[i].Due < end ? work[i].Due : end;
						Monitor.Wait(work, TimeSpan.FromMilliseconds(Math.Clamp((wake - now).TotalMilliseconds, 1, 60000)));
					}
				}
				try
				{
					next?.Invoke();
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
					Screen.Current?.Print($"crash: {e.GetType().Name}: {e.Message}");
				}
			}
			return true;
		}

		class LoopContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(() => d(state));
			public override SynchronizationContext CreateCopy() => this;
		}
	}

	/// <summary>What the phone shows: the app's pages, the renderers made for their elements, and the lines printed.</summary>
	public class Screen : INavigation
	{
		static readonly object subscriber = new object();
		readonly List<Page> modals = new List<Page>();
		readonly HashSet<TabbedPage> tabbedPages = new HashSet<TabbedPage>();

		static Screen()
		{
			UserDialogs.Shown += line => Current?.Print(line);
			PopupNavigation.Instance.Pushed += (s, e) => Current?.Show(e.Page);
			PopupNavigation.Instance.Popped += (s, e) => Current?.Print(Current.Line(Current.Top));
		}

		static void SubscribeDialogs()
		{
			MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, a) =>
			{
				var confirm = a.Accept != null && a.Cancel != null;
				Current?.Print($"{(confirm ? "confirm" : "alert")}: {a.Title}: {a.Message}");
				Device.BeginInvokeOnMainThread(() => a.SetResult(confirm && UserDialogs.ConfirmAnswer));
			});
			MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, a) =>
			{
				Current?.Print($"sheet: {a.Title}");
				// Every action sheet is answered with its Cancel choice, and no item is ever
				// picked.
				Device.BeginInvokeOnMainThread(() => a.SetResult(a.Cancel));
			});
		}

		public static Screen Current { get; private set; }
		/// <summary>Raised with each line the screen prints.</summary>
		public static event Action<string> Printed;

		public List<string> Lines { get; } = new List<string>();
		public Application App { get; private set; }
		public Dictionary<Element, IVisualElementRenderer> Renderers { get; } = new Dictionary<Element, IVisualElementRenderer>();
		public IEnumerable<GoogleMap> Maps => Renderers.Values.OfType<MapRenderer>().Select(r => r.Control.Map);
		public Page MainPage => App.MainPage;
		public Page Modal => modals.LastOrDefault();
		public PopupPage Popup => PopupNavigation.Instance.PopupStack.LastOrDefault();
		/// <summary>The page on top: the top popup, else the top modal page, else MainPage.</summary>
		public Page Top => (Page)Popup ?? Modal ?? MainPage;
		/// <summary>The page a person sees: Top, or its current tab.</summary>
		public Page Shown => Top is TabbedPage tabs ? tabs.CurrentPage : Top;

		public T Renderer<T>(Element element) where T : class => Renderers.TryGetValue(element, out var r) ? r as T : null;

		public void Print(string line)
		{
			lock (Lines)
				Lines.Add(line);
			Printed?.Invoke(line);
		}

		internal static void Init(Assembly droid)
		{
			Current = null;
			PopupNavigation.Instance.PopAllAsync(false);
			UserDialogs.Instance.HideLoading();
			MainLoop.Clear();
			typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
			SubscribeDialogs();
			Current = new Screen();
			Device.PlatformServices = new Services(Assemblies(droid));
			Device.Info = new Info();
			DependencyService.Register<ISystemResourcesProvider, SystemResources>();
			Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
		}

		static Assembly[] Assemblies(Assembly droid)
		{
			var all = new List<Assembly> { typeof(Xamarin.Forms.Xaml.Extensions).Assembly, droid };
			for (var i = 0; i < all.Count; i++)
				foreach (var name in all[i].GetReferencedAssemblies())
					if (!name.Name.StartsWith("System") && !name.Name.StartsWith("Microsoft") && name.Name != "netstandard" && name.Name != "mscorlib"
						&& all.All(a => a.GetName().Name != name.Name))
						all.Add(Assembly.Load(name));
			return all.ToArray();
		}

		internal void Load(Application app)
		{
			App = app;
			app.NavigationProxy.Inner = this;
			app.DescendantAdded += (s, e) => Render(e.Element);
			app.PropertyChanging += (s, e) =>
			{
				if (e.PropertyName == nameof(Application.MainPage))
					((IPageController)Modal ?? MainPage).SendDisappearing();
			};
			app.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName != nameof(Application.MainPage))
					return;
				modals.Clear();
				Show(MainPage);
			};
			Show(MainPage);
			app.SendStart();
		}

		string Line(Page page) =>
			$"{(page is PopupPage ? "popup" : modals.Contains(page) ? "modal" : "page")}: {page.GetType().Name}";

		void Show(Page page)
		{
			Print(Line(page));
			// Every page is laid out at a fixed 360 by 640, whatever the device.
			page.Layout(new Rectangle(0, 0, 360, 640));
			Render(page);
			((IPageController)page).SendAppearing();
			if (page is TabbedPage tabs)
			{
				Print("tab: " + tabs.CurrentPage?.Title);
				if (tabbedPages.Add(tabs))
				{
					var current = tabs.CurrentPage;
					tabs.CurrentPageChanged += (s, e) =>
					{
						((IPageController)current)?.SendDisappearing();
						current = tabs.CurrentPage;
						Print("tab: " + current?.Title);
						((IPageController)current)?.SendAppearing();
					};
				}
			}
		}

		void Render(Element element)
		{
			if (element is Page page)
				page.IsPlatformEnabled = true;
			if (!Renderers.ContainsKey(element) && Registrar.Registered.GetHandlerTypeForObject(element) is Type type)
			{
				var renderer = (IVisualElementRenderer)Activator.CreateInstance(type);
				Renderers[element] = renderer;
				renderer.SetElement((VisualElement)element);
			}
			foreach (var child in ((IElementController)element).LogicalChildren.ToList())
				Render(child);
		}

		public IReadOnlyList<Page> ModalStack => modals;

		public Task PushModalAsync(Page page, bool animated)
		{
			((IPageController)Modal ?? MainPage).SendDisappearing();
			modals.Add(page);
			Show(page);
			return Task.CompletedTask;
		}

		public Task<Page> PopModalAsync(bool animated)
		{
			var page = modals.Last();
			modals.Remove(page);
			((IPageController)page).SendDisappearing();
			Show(Modal ?? MainPage);
			return Task.FromResult(page);
		}

		Task INavigation.PushModalAsync(Page page) => PushModalAsync(page, true);
		Task<Page> INavigation.PopModalAsync() => PopModalAsync(true);
		IReadOnlyList<Page> INavigation.NavigationStack => new Page[0];
		static Exception NoStack => new InvalidOperationException("Only modal navigation is supported globally on Android, please use a NavigationPage.");
		void INavigation.InsertPageBefore(Page page, Page before) => throw NoStack;
		Task<Page> INavigation.PopAsync() => throw NoStack;
		Task<Page> INavigation.PopAsync(bool animated) => throw NoStack;
		Task INavigation.PopToRootAsync() => throw NoStack;
		Task INavigation.PopToRootAsync(bool animated) => throw NoStack;
		Task INavigation.PushAsync(Page page) => throw NoStack;
		Task INavigation.PushAsync(Page page, bool animated) => throw NoStack;
		void INavigation.RemovePage(Page page) => throw NoStack;

		class Services : IPlatformServices
		{
			static readonly HttpClient http = new HttpClient();
			readonly Assembly[] assemblies;

			public Services(Assembly[] assemblies) { this.assemblies = assemblies; }

			public bool IsInvokeRequired => MainLoop.IsInvokeRequired;
			/// <summary>
			/// Always Light here, whatever the system setting.
			/// </summary>
			public OSAppTheme RequestedTheme => OSAppTheme.Light;
			public string RuntimePlatform => Device.Android;
			public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);
			public Ticker CreateTicker() => new LoopTicker();
			public Assembly[] GetAssemblies() => assemblies;
			public string GetHash(string input) => GetMD5Hash(input);
			public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
			public Color GetNamedColor(string name) => Color.Default;
			public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);
			public IIsolatedStorageFile GetUserStoreForApplication() => new AppStore();
			/// <summary>
			/// The URL is printed here instead of being opened in another app, as Android would do.
			/// </summary>
			public void OpenUriAction(Uri uri) => Current?.Print("url: " + uri);
			public void QuitApplication() { }
			/// <summary>
			/// Every native view measures as zero here, while Android measures the real view.
			/// </summary>
			public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);

			public void StartTimer(TimeSpan interval, Func<bool> callback) =>
				MainLoop.Post(() => { if (callback()) StartTimer(interval, callback); }, interval);

			public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
			{
				NamedSize.Micro => 10, NamedSize.Medium => 17, NamedSize.Large => 22, NamedSize.Body => 16,
				NamedSize.Caption => 12, NamedSize.Header => 96, NamedSize.Title => 24, NamedSize.Subtitle => 16, _ => 14
			};
		}

		/// <summary>The app's own file store (UriImageSource keeps its cache folder there).</summary>
		class AppStore : IIsolatedStorageFile
		{
			readonly IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();

			public Task CreateDirectoryAsync(string path) { store.CreateDirectory(path); return Task.CompletedTask; }
			public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(store.DirectoryExists(path));
			public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(store.FileExists(path));
			public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(store.GetLastWriteTime(path));
			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(store.OpenFile(path, mode, access));
			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(store.OpenFile(path, mode, access, share));
		}

		class LoopTicker : Ticker
		{
			int run;

			protected override void EnableTimer() => Frame(++run);
			protected override void DisableTimer() => run++;

			void Frame(int r) => MainLoop.Post(() =>
			{
				if (r != run)
					return;
				SendSignals();
				Frame(r);
			}, TimeSpan.FromMilliseconds(16));
		}

		class Info : DeviceInfo
		{
			public override Size PixelScreenSize => new Size(1080, 1920);
			public override Size ScaledScreenSize => new Size(360, 640);
			public override double ScalingFactor => 3;
		}

		class SystemResources : ISystemResourcesProvider
		{
			public IResourceDictionary GetSystemResources() => new ResourceDictionary();
		}
	}
}
