// Stand-in for Acr.UserDialogs (not served here): dialogs are shown as lines on the device's screen and answered at once.
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
	public enum MaskType { Black, Gradient }

	public class AlertConfig
	{
		public string Title { get; set; }
		public string Message { get; set; }
		public string OkText { get; set; } = "Ok";
		public Action OnAction { get; set; }
	}

	public interface IProgressDialog : IDisposable
	{
		void Hide();
	}

	public interface IUserDialogs
	{
		IDisposable Alert(string message, string title = null, string okText = null);
		IDisposable Alert(AlertConfig config);
		Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
		Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
		void ShowLoading(string title = null, MaskType? maskType = null);
		void HideLoading();
		IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
	}

	public static class UserDialogs
	{
		public static IUserDialogs Instance { get; } = new DeviceDialogs();

		/// <summary>Raised with each line the dialogs put on the screen.</summary>
		public static event Action<string> Shown;

		/// <summary>What the person answers to a confirm.</summary>
		public static bool ConfirmAnswer { get; set; } = true;

		class DeviceDialogs : IUserDialogs, IProgressDialog
		{
			bool loading;

			/// <summary>
			/// okText is dropped here, so the shown line carries only title and message; in
			/// Acr.UserDialogs it is the text of the alert's button.
			/// </summary>
			public IDisposable Alert(string message, string title = null, string okText = null) => Alert(new AlertConfig { Message = message, Title = title });

			public IDisposable Alert(AlertConfig config)
			{
				Shown?.Invoke($"alert: {config.Title}: {config.Message}");
				// With no one to tap OK, OnAction is queued to the main thread as soon as the
				// alert is shown; Acr.UserDialogs runs it only when the alert is dismissed.
				if (config.OnAction != null)
					Device.BeginInvokeOnMainThread(config.OnAction);
				return this;
			}

			public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
			{
				Alert(message, title, okText);
				return Task.CompletedTask;
			}

			public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
			{
				Shown?.Invoke($"confirm: {title}: {message}");
				return Task.FromResult(ConfirmAnswer);
			}

			public void ShowLoading(string title = null, MaskType? maskType = null) => Loading(title, maskType: maskType);

			public void HideLoading()
			{
				if (loading)
					Shown?.Invoke("loading: hidden");
				loading = false;
			}

			public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
			{
				if (show)
					Shown?.Invoke($"loading: {title ?? "Loading"}");
				loading |= show;
				return this;
			}

			public void Hide() => HideLoading();

			public void Dispose() { }
		}
	}
}
