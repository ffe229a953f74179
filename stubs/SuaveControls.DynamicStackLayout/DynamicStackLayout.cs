// Stand-in for SuaveControls.DynamicStackLayout (not served here): a StackLayout whose children come from ItemsSource and ItemTemplate.
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace SuaveControls.DynamicStackLayout
{
	public class DynamicStackLayout : StackLayout
	{
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(DynamicStackLayout),
			propertyChanged: (b, o, n) => ((DynamicStackLayout)b).OnItemsSourceChanged(o as INotifyCollectionChanged, n as INotifyCollectionChanged));

		public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(DynamicStackLayout),
			propertyChanged: (b, o, n) => ((DynamicStackLayout)b).MakeChildren());

		public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

		public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

		void OnItemsSourceChanged(INotifyCollectionChanged oldItems, INotifyCollectionChanged newItems)
		{
			if (oldItems != null)
				oldItems.CollectionChanged -= OnCollectionChanged;
			if (newItems != null)
				newItems.CollectionChanged += OnCollectionChanged;
			MakeChildren();
		}

		void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => MakeChildren();

		void MakeChildren()
		{
			Children.Clear();
			if (ItemsSource == null || ItemTemplate == null)
				return;
			foreach (var item in ItemsSource)
			{
				var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
				var content = template.CreateContent();
				var view = content as View ?? (content as ViewCell)?.View;
				view.BindingContext = item;
				Children.Add(view);
			}
		}
	}
}
