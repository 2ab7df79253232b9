// Stand-in for the CarouselView.FormsPlugin package: a view showing one item of ItemsSource at a time.
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public class PositionSelectedEventArgs : EventArgs
    {
        public int NewValue { get; set; }
    }

    /// <summary>Shows ItemsSource's item at Position through ItemTemplate; setting Position (a swipe) raises PositionSelected.</summary>
    public class CarouselViewControl : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource),
            typeof(IEnumerable), typeof(CarouselViewControl), null,
            propertyChanged: (b, o, n) => { var c = (CarouselViewControl)b; c.Position = c.CoercePosition(c.Position); });

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CarouselViewControl));

        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position),
            typeof(int), typeof(CarouselViewControl), 0, BindingMode.TwoWay,
            coerceValue: (b, v) => ((CarouselViewControl)b).CoercePosition((int)v),
            propertyChanged: (b, o, n) => ((CarouselViewControl)b).PositionSelected?.Invoke(b, new PositionSelectedEventArgs { NewValue = (int)n }));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public int Position
        {
            get => (int)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public event EventHandler<PositionSelectedEventArgs> PositionSelected;

        /// <summary>Keeps Position on an existing item (0 when there are none).</summary>
        int CoercePosition(int position)
        {
            int count = ItemsSource?.Cast<object>().Count() ?? 0;
            return count == 0 ? 0 : Math.Max(0, Math.Min(position, count - 1));
        }
    }
}

namespace CarouselView.FormsPlugin.Android
{
    public static class CarouselViewRenderer
    {
        /// <summary>Keeps the renderer in the app on a real device; the phone here draws the control itself.</summary>
        public static void Init() { }
    }
}
