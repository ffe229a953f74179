// Stand-in for Rg.Plugins.Popup (not served here): popup pages kept on one stack above the current page.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
	public class PopupPage : ContentPage
	{
	}
}

namespace Rg.Plugins.Popup.Events
{
	public class PopupNavigationEventArgs : EventArgs
	{
		public PopupNavigationEventArgs(PopupPage page) { Page = page; }

		public PopupPage Page { get; }
	}
}

namespace Rg.Plugins.Popup.Contracts
{
	public interface IPopupNavigation
	{
		event EventHandler<PopupNavigationEventArgs> Pushed;
		event EventHandler<PopupNavigationEventArgs> Popped;
		IReadOnlyList<PopupPage> PopupStack { get; }
		Task PushAsync(PopupPage page, bool animate = true);
		Task PopAllAsync(bool animate = true);
	}
}

namespace Rg.Plugins.Popup.Services
{
	public static class PopupNavigation
	{
		public static IPopupNavigation Instance { get; } = new PopupStackNavigation();

		class PopupStackNavigation : IPopupNavigation
		{
			readonly List<PopupPage> stack = new List<PopupPage>();

			public event EventHandler<PopupNavigationEventArgs> Pushed;
			public event EventHandler<PopupNavigationEventArgs> Popped;

			public IReadOnlyList<PopupPage> PopupStack => stack;

			/// <summary>
			/// The animate flag is ignored and the task is already complete on return, with
			/// Appearing sent and Pushed raised before it; Rg.Plugins.Popup can animate the page in
			/// first.
			/// </summary>
			public Task PushAsync(PopupPage page, bool animate = true)
			{
				stack.Add(page);
				page.Parent = Application.Current;
				((IPageController)page).SendAppearing();
				Pushed?.Invoke(this, new PopupNavigationEventArgs(page));
				return Task.CompletedTask;
			}

			public Task PopAllAsync(bool animate = true)
			{
				while (stack.Count > 0)
					Remove(stack[stack.Count - 1]);
				return Task.CompletedTask;
			}

			void Remove(PopupPage page)
			{
				stack.Remove(page);
				((IPageController)page).SendDisappearing();
				Popped?.Invoke(this, new PopupNavigationEventArgs(page));
			}
		}
	}
}

namespace Rg.Plugins.Popup.Extensions
{
	public static class NavigationExtension
	{
		public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true) =>
			PopupNavigation.Instance.PushAsync(page, animate);

		public static Task PopAllPopupAsync(this INavigation navigation, bool animate = true) =>
			PopupNavigation.Instance.PopAllAsync(animate);
	}
}
