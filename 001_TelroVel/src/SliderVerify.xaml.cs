/*
 * A slide-to-verify control: the user drags a thumb along a canvas, a fill bar follows it, and
 * releasing at the right end counts as passed. Each release raises the bubbling ResultChanged
 * event with the outcome. Restart puts the thumb, fill and hint back; it runs whenever the control
 * becomes visible and when a passed slider is dragged again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace TelroVel
{
    /// <summary>
    /// 滑动验证：把滑块拖到最右端即通过，结果以 ResultChanged 通知（OriginalSource 为 bool）
    /// </summary>
    public partial class SliderVerify : UserControl
    {
        public static readonly RoutedEvent ResultChangedEvent = EventManager.RegisterRoutedEvent("ResultChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SliderVerify));

        public event RoutedEventHandler ResultChanged
        {
            add { AddHandler(ResultChangedEvent, value); }
            remove { RemoveHandler(ResultChangedEvent, value); }
        }

        private bool isPassed;

        public SliderVerify()
        {
            InitializeComponent();
            // 再次显示时重新验证
            IsVisibleChanged += (s, e) =>
            {
                if (IsVisible)
                {
                    Restart();
                }
            };
        }

        /// <summary>
        /// Furthest left offset for the thumb: a 300-wide control with a 40-wide thumb gives 260,
        /// and a control narrower than the thumb gives 0.
        /// </summary>
        private double MaxLeft
        {
            get { return Math.Max(0, this.ActualWidth - SliderThumb.Width); }
        }

        private void SliderThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // 通过后仍在显示（如发送失败）：再拖动即重新验证
            if (isPassed)
            {
                Restart();
            }
            double left = Math.Min(MaxLeft, Math.Max(0, Canvas.GetLeft(SliderThumb) + e.HorizontalChange));
            Canvas.SetLeft(SliderThumb, left);
            // The fill reaches the thumb's centre, e.g. left 100 with a 40-wide thumb gives 120.
            Passed.Width = left + SliderThumb.Width / 2;
        }

        private void SliderThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (isPassed)
            {
                return;
            }
            // 拖到末端（允许 2 像素误差）才算通过，否则滑块回到起点
            isPassed = Canvas.GetLeft(SliderThumb) >= MaxLeft - 2;
            if (isPassed)
            {
                Passed.Width = this.ActualWidth;
                HintText.Text = "验证通过";
            }
            else
            {
                Restart();
            }
            // Raised on both outcomes; handlers read the bool from OriginalSource.
            RaiseEvent(new RoutedEventArgs(ResultChangedEvent, isPassed));
        }

        /// <summary>
        /// 重新验证
        /// </summary>
        public void Restart()
        {
            isPassed = false;
            Canvas.SetLeft(SliderThumb, 0);
            Passed.Width = 0;
            HintText.Text = "向右拖动滑块完成验证";
        }
    }
}
