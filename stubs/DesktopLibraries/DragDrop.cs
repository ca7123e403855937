// Replacement for GongSolutions.Wpf.DragDrop (not served here): attached properties that make an
// ItemsControl a drag source and a drop target whose DropHandler decides, through WPF drag and drop.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);
        void Drop(IDropInfo dropInfo);
    }

    public interface IDropInfo
    {
        object Data { get; }
        object TargetItem { get; }
        Type DropTargetAdorner { get; set; }
        DragDropEffects Effects { get; set; }
    }

    public static class DropTargetAdorners
    {
        public static Type Highlight => typeof(HighlightAdorner);
    }

    internal class HighlightAdorner : Adorner
    {
        public HighlightAdorner(UIElement element) : base(element)
        {
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(null, new Pen(SystemColors.HighlightBrush, 2), new Rect(AdornedElement.RenderSize));
        }
    }

    internal class DropInfo : IDropInfo
    {
        public object Data { get; set; }
        public object TargetItem { get; set; }
        public UIElement TargetContainer { get; set; }
        public Type DropTargetAdorner { get; set; }
        public DragDropEffects Effects { get; set; }
    }

    public static class DragDrop
    {
        private const string Format = "GongSolutions.Wpf.DragDrop";
        private static Point? dragStart;
        private static object dragged;
        private static Adorner adorner;

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, (d, e) =>
            {
                var list = (ItemsControl)d;
                list.PreviewMouseLeftButtonDown += (_, args) =>
                {
                    dragged = (ItemsControl.ContainerFromElement(list, (DependencyObject)args.OriginalSource) as FrameworkElement)?.DataContext;
                    dragStart = args.GetPosition(list);
                };
                list.PreviewMouseMove += (_, args) =>
                {
                    if (dragged == null || dragStart == null || args.LeftButton != MouseButtonState.Pressed) return;
                    var moved = args.GetPosition(list) - dragStart.Value;
                    if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance) return;
                    dragStart = null;
                    System.Windows.DragDrop.DoDragDrop(list, new DataObject(Format, dragged), DragDropEffects.Move | DragDropEffects.Copy);
                };
            }));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, (d, e) =>
            {
                var list = (ItemsControl)d;
                list.AllowDrop = true;
                list.DragOver += (_, args) =>
                {
                    var info = Ask(list, args);
                    args.Effects = info.Effects;
                    ShowAdorner(info);
                    args.Handled = true;
                };
                list.DragLeave += (_, args) => ShowAdorner(null);
                list.Drop += (_, args) =>
                {
                    ShowAdorner(null);
                    var info = Ask(list, args);
                    if (info.Effects != DragDropEffects.None) GetDropHandler(list).Drop(info);
                    args.Handled = true;
                };
            }));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static bool GetIsDragSource(UIElement target) => (bool)target.GetValue(IsDragSourceProperty);
        public static void SetIsDragSource(UIElement target, bool value) => target.SetValue(IsDragSourceProperty, value);
        public static bool GetIsDropTarget(UIElement target) => (bool)target.GetValue(IsDropTargetProperty);
        public static void SetIsDropTarget(UIElement target, bool value) => target.SetValue(IsDropTargetProperty, value);
        public static IDropTarget GetDropHandler(UIElement target) => (IDropTarget)target.GetValue(DropHandlerProperty);
        public static void SetDropHandler(UIElement target, IDropTarget value) => target.SetValue(DropHandlerProperty, value);

        /// <summary>
        /// Lets the list's drop handler judge the dragged item over the item under the mouse.
        /// </summary>
        private static DropInfo Ask(ItemsControl list, DragEventArgs args)
        {
            var container = ItemsControl.ContainerFromElement(list, (DependencyObject)args.OriginalSource) as FrameworkElement;
            var info = new DropInfo { Data = args.Data.GetData(Format), TargetItem = container?.DataContext, TargetContainer = container, Effects = DragDropEffects.None };
            GetDropHandler(list)?.DragOver(info);
            return info;
        }

        private static void ShowAdorner(DropInfo info)
        {
            if (adorner != null) AdornerLayer.GetAdornerLayer(adorner.AdornedElement)?.Remove(adorner);
            adorner = null;
            if (info?.DropTargetAdorner != DropTargetAdorners.Highlight || info.TargetContainer == null) return;
            adorner = new HighlightAdorner(info.TargetContainer);
            AdornerLayer.GetAdornerLayer(info.TargetContainer)?.Add(adorner);
        }
    }
}
