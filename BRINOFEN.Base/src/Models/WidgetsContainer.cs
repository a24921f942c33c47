/*
 * Stacks a given list of widget views inside a scroll view. The padding comes from JSON style
 * settings stored with this node's widget record. LoadSelf looks the record up by Id in the
 * repository. If that record or its settings are missing, it returns an empty StackLayout and none
 * of the widgets show.
 */
using BRINOFEN.Base.Models.System;
using Newtonsoft.Json;
using System.Collections.Generic;
using Xamarin.Forms;

namespace BRINOFEN.Base.Models
{
    /// <summary>
    /// Padding values deserialized from the widget record's StyleProperties JSON. Property names
    /// must match the JSON keys, and absent keys stay 0.
    /// </summary>
    public class WidgetsContainerSettings
    {
        public int TabletPaddingAll { get; set; }
        public int TabletPaddingHorizontal { get; set; }
        public int TabletPaddingVertical { get; set; }
        public int PhonePaddingHorizontal { get; set; }
        public int PhonePaddingVertical { get; set; }
    }
    public class WidgetsContainer : NodeBase
    {
        Repository _contentRepository;
        public WidgetsContainer(List<View> widgets, Repository contentRepository)
        {
            Widgets = widgets;
            _contentRepository = contentRepository;
        }
        public List<View> Widgets { get; set; }

        /// <summary>
        /// The widgets are placed only when settings load, so a node without a widget record shows
        /// nothing.
        /// </summary>
        public override View LoadSelf()
        {
            var widgetSettings = LoadWidgetSettings();
            if(widgetSettings == null)
                return new StackLayout();

            // A tablet uses the tablet values, and every other idiom uses the phone values. The
            // bottom gets 100 extra: PhonePaddingVertical 10 gives a top of 10 and a bottom of
            // 110.
            var stackOuter = new StackLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = Device.Idiom == TargetIdiom.Tablet ? new Thickness(widgetSettings.TabletPaddingHorizontal, widgetSettings.TabletPaddingVertical, widgetSettings.TabletPaddingHorizontal, widgetSettings.TabletPaddingVertical + 100) :
                    new Thickness(widgetSettings.PhonePaddingHorizontal, widgetSettings.PhonePaddingVertical, widgetSettings.PhonePaddingHorizontal, widgetSettings.PhonePaddingVertical + 100)

            };

            // Widgets are added in list order, which sets their top-to-bottom order on screen.
            foreach (var w in Widgets)
            {
                stackOuter.Children.Add(w);
            }

            var scrollView = new ScrollView
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = (Color)Application.Current.Resources["widgetContainerBackgroundColor"],
                Content = stackOuter};

            return scrollView;
        }

        /// <summary>
        /// Returns null when no widget record exists. A StyleProperties value of the JSON literal
        /// null also yields null, which LoadSelf treats the same way.
        /// </summary>
        private WidgetsContainerSettings LoadWidgetSettings()
        {
            var widget = _contentRepository.GetWidgetById(Id);

            if (widget == null)
                return null;

            return JsonConvert.DeserializeObject<WidgetsContainerSettings>(widget.StyleProperties);
        }
    }
}
