/*
 * Registers attached dependency properties that let styles and templates carry extra values on any
 * element: a corner radius, a padding, several brushes, an int, a double, an orientation, a stroke
 * thickness and a text. Each property follows the same pattern: a static DependencyProperty field
 * plus Get and Set accessors, which XAML uses for attribute syntax. Every registration marks the
 * property Inherits, so a value set on a container flows down to its descendants unless one sets
 * its own. Every registration also marks it AffectsRender, so a change triggers a redraw.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FeedbackCommon.HelpersInternal
{
    class FBCommonAttachedHelper
    {
        /// <summary>
        /// XAML resolves FBCommonAttachedHelper.CornerRadius by pairing the registered name with
        /// GetCornerRadius and SetCornerRadius, so renaming one without the others breaks markup.
        /// The default new CornerRadius() is zero on all four corners.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.RegisterAttached(
                "CornerRadius",
                typeof(CornerRadius),
                typeof(FBCommonAttachedHelper),
                new FrameworkPropertyMetadata(
                    new CornerRadius(),
                    FrameworkPropertyMetadataOptions.AffectsRender |
                    FrameworkPropertyMetadataOptions.Inherits));
        /// <summary>
        /// This attribute only controls where designers list the property. It does not stop
        /// SetValue on other DependencyObject types.
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof(FrameworkElement))]
        public static CornerRadius GetCornerRadius(DependencyObject obj)
        {
            // GetValue returns the local, inherited or default value, so the unboxing cast always
            // finds a CornerRadius here.
            return (CornerRadius)obj.GetValue(CornerRadiusProperty);
        }
        public static void SetCornerRadius(DependencyObject obj, CornerRadius value)
        {
            obj.SetValue(CornerRadiusProperty, value);
        }

        /// <summary>
        /// Because it inherits, a padding set on a panel also reaches child templates that read
        /// this property, not just the panel itself. The default is zero on every side.
        /// </summary>
        public static readonly DependencyProperty PaddingProperty =
            DependencyProperty.RegisterAttached(
                "Padding",
                typeof(Thickness),
                typeof(FBCommonAttachedHelper),
                new FrameworkPropertyMetadata(
                    new Thickness(),
                    FrameworkPropertyMetadataOptions.AffectsRender |
                    FrameworkPropertyMetadataOptions.Inherits));
        [AttachedPropertyBrowsableForType(typeof(FrameworkElement))]
        public static Thickness GetPadding(DependencyObject obj)
        {
            return (Thickness)obj.GetValue(PaddingProperty);
        }
        public static void SetPadding(DependencyObject obj, Thickness value)
        {
            obj.SetValue(PaddingProperty, value);
        }

        /// <summary>
        /// The brush properties default to null, which paints nothing. A template bound to one
        /// shows no fill until a style or ancestor sets it.
        /// </summary>
        public static readonly DependencyProperty ForeOverBrushProperty = DependencyProperty.RegisterAttached("ForeOverBrush", typeof(Brush), typeof(FBCommonAttachedHelper), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Inherits));
        [AttachedPropertyBrowsableForType(typeof(FrameworkElement))]
        public static Brush GetForeOverBrush(DependencyObject obj)
        {
            return (Brush)obj.GetValue(ForeOverBrushProperty);
        }
        public static void SetForeOverBrush(DependencyObject obj, Brush value)
        {
            obj.SetValue(ForeOverBrushProperty, value);
        }

        /// <summary>
        /// Inherits like the other brushes, so one icon brush set on a container colours icons in
        /// every nested template that reads it.
        /// </summary>
        public static readonly DependencyProperty IconBrushProperty = DependencyProperty.RegisterAttached("IconBrush", typeof(Brush), typeof(FBCommonAttachedHelper), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Inherits));
        [AttachedPropertyBrowsableForType(typeof(FrameworkElement))]
        public static Brush GetIconBrush(DependencyObject obj)
        {
            return (Brush)obj.GetValue(IconBrushProperty);
        }
        public static void SetIconBrush(DependencyObject obj, Brush value)
        {
            obj.SetValue(IconBrushProperty, value);
        }

        /// <summary>
        /// Null by default; a value set on an ancestor applies to descendants that do not set their
        /// own.
        /// </summary>
        public static readonly DependencyProperty OverBrushProperty = DependencyProperty.RegisterAttached("OverBrush", typeof(Brush), typeof(FBCommonAttachedHelper), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Inherits));
        [AttachedPropertyBrowsableForType(typeof(FrameworkElement))]
        public static Brush GetOverBrush(DependencyObject obj)
        {
            return (Brush)obj.GetValue(OverBrushProperty);
        }
        public static void SetOverBrush(DependencyObject obj, Brush value)
        {
            obj.SetValue(OverBrushProperty, value);
        }

        /// <summary>
        /// Null by default, so a template that uses it for the disabled state draws no fill there
        /// until a style sets it.
        /// </summary>
        public static readonly DependencyProperty DisableBrushProperty = DependencyProperty.RegisterAttached("DisableBrush", typeof(Brush), typeof(FBCommonAttachedHelper), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Inherits));
        [AttachedPropertyBrowsableForType(typeof(FrameworkElement))]
        public static Brush GetDisableBrush(DependencyObject obj)
        {
            return (Brush)obj.GetValue(DisableBrushProperty);
        }
        public static void SetDisableBrush(DependencyObject obj, Brush value)
        {
            obj.SetValue(DisableBrushProperty, value);
        }

        /// <summary>
        /// The default's boxed type must match the registered type exactly, or registration throws.
        /// That is why this int property uses 0 and the double properties use 0.0.
        /// </summary>
        public static readonly DependencyProperty IntValueProperty = DependencyProperty.RegisterAttached("IntValue", typeof(int), typeof(FBCommonAttachedHelper), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Inherits));
        [AttachedPropertyBrowsableForType(typeof(FrameworkElement))]
        public static int GetIntValue(DependencyObject obj)
        {
            return (int)obj.GetValue(IntValueProperty);
        }
        public static void SetIntValue(DependencyObject obj, int value)
        {
            obj.SetValue(IntValueProperty, value);
        }

        /// <summary>
        /// Uses 0.0, a double literal, to match typeof(double). An int 0 here would fail when the
        /// type is first loaded.
        /// </summary>
        public static readonly DependencyProperty DoubleValueProperty = DependencyProperty.RegisterAttached("DoubleValue", typeof(double), typeof(FBCommonAttachedHelper), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Inherits));
        [AttachedPropertyBrowsableForType(typeof(FrameworkElement))]
        public static double GetDoubleValue(DependencyObject obj)
        {
            return (double)obj.GetValue(DoubleValueProperty);
        }
        public static void SetDoubleValue(DependencyObject obj, double value)
        {
            obj.SetValue(DoubleValueProperty, value);
        }

        /// <summary>
        /// Defaults to Horizontal, so templates reading it lay out horizontally unless an element
        /// or ancestor sets Vertical.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.RegisterAttached("Orientation", typeof(Orientation), typeof(FBCommonAttachedHelper), new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Inherits));
        [AttachedPropertyBrowsableForType(typeof(FrameworkElement))]
        public static Orientation GetOrientation(DependencyObject obj)
        {
            return (Orientation)obj.GetValue(OrientationProperty);
        }
        public static void SetOrientation(DependencyObject obj, Orientation value)
        {
            obj.SetValue(OrientationProperty, value);
        }

        /// <summary>
        /// The default 0.0 means a stroke sized from this value draws nothing until it is set.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.RegisterAttached(
                "StrokeThickness",
                typeof(double),
                typeof(FBCommonAttachedHelper),
                new FrameworkPropertyMetadata(
                    0.0,
                    FrameworkPropertyMetadataOptions.AffectsRender |
                    FrameworkPropertyMetadataOptions.Inherits));
        [AttachedPropertyBrowsableForType(typeof(FrameworkElement))]
        public static double GetStrokeThickness(DependencyObject obj)
        {
            return (double)obj.GetValue(StrokeThicknessProperty);
        }
        public static void SetStrokeThickness(DependencyObject obj, double value)
        {
            obj.SetValue(StrokeThicknessProperty, value);
        }

        /// <summary>
        /// Defaults to null. Because it inherits, a text set on a container reaches nested
        /// templates that bind to it.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.RegisterAttached("Text", typeof(string), typeof(FBCommonAttachedHelper), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Inherits));
        [AttachedPropertyBrowsableForType(typeof(FrameworkElement))]
        public static string GetText(DependencyObject obj)
        {
            return (string)obj.GetValue(TextProperty);
        }
        public static void SetText(DependencyObject obj, string value)
        {
            obj.SetValue(TextProperty, value);
        }

        /// <summary>
        /// Null by default and inherited like the other brushes; a style sets it to colour the
        /// pressed or checked state.
        /// </summary>
        public static readonly DependencyProperty PressCheckBrushProperty = DependencyProperty.RegisterAttached("PressCheckBrush", typeof(Brush), typeof(FBCommonAttachedHelper), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Inherits));

        [AttachedPropertyBrowsableForType(typeof(FrameworkElement))]
        public static Brush GetPressCheckBrush(DependencyObject obj)
        {
            return (Brush)obj.GetValue(PressCheckBrushProperty);
        }
        public static void SetPressCheckBrush(DependencyObject obj, Brush value)
        {
            obj.SetValue(PressCheckBrushProperty, value);
        }
    }
}
