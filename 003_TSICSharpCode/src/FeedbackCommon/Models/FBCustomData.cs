/*
 * A plain set of styling values for the feedback window: six colour strings plus a font size and a
 * title height, with no checks or conversion of their own.
 */
namespace FeedbackCommon.Models
{
    /// <summary>
    /// 意见反馈界面可以自定义样式
    /// </summary>
    class FBCustomData
    {
        public string CheckBoxAndAddImageColor { get; set; }
        public string TitleBackColor { get; set; }
        public string TextForeColor { get; set; }
        public string ButtonBackColor { get; set; }
        public string LinkForeColor { get; set; }
        public string ErrorBrushColor { get; set; }
        public double TextFontSize { get; set; }
        public double TitleHeight { get; set; }
    }
}
