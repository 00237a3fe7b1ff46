using System;
using System.Collections.Generic;
using System.Linq;
using RenlaVik.Models;
using RenlaVik.ViewModels;
using RenlaVik.Views;
using Xamarin.Forms;

namespace RenlaVik.Layout
{
    /// <summary>
    /// Shows one tile per item of ItemsSource (the menu's MenuTileViews) in square cells, as many
    /// to a row as fit the widest tile, and sets SelectedIndex to the index of a tapped tile.
    /// </summary>
    public class WrapLayout : Layout<View>
    {
        #region --Bindable Properties--

        /// <summary>
        /// Only assigning a new collection rebuilds the tiles. Adding to or removing from the same
        /// collection does not raise propertyChanged, so the layout does not see it.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable<TileItem>), typeof(WrapLayout), null,
                propertyChanged: (bindable, oldValue, newValue) => ((WrapLayout)bindable).LoadItems());

        /// <summary>
        /// TwoWay, so a tap reaches the bound view model. -1 means no tile has been tapped yet.
        /// Tapping the selected tile again writes the same value and raises no change.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(WrapLayout), -1, BindingMode.TwoWay);

        /// <summary>
        /// Spacing changes only re-run layout. The tile views are kept.
        /// </summary>
        public static readonly BindableProperty ColumnSpacingProperty =
            BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(WrapLayout), 10.0,
                propertyChanged: (bindable, oldValue, newValue) => ((WrapLayout)bindable).InvalidateLayout());

        public static readonly BindableProperty RowSpacingProperty =
            BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(WrapLayout), 10.0,
                propertyChanged: (bindable, oldValue, newValue) => ((WrapLayout)bindable).InvalidateLayout());

        public IEnumerable<TileItem> ItemsSource
        {
            get { return (IEnumerable<TileItem>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public double ColumnSpacing
        {
            get { return (double)GetValue(ColumnSpacingProperty); }
            set { SetValue(ColumnSpacingProperty, value); }
        }

        public double RowSpacing
        {
            get { return (double)GetValue(RowSpacingProperty); }
            set { SetValue(RowSpacingProperty, value); }
        }

        #endregion

        #region --Items--

        /// <summary>
        /// Rebuilds every tile from ItemsSource. Clearing first drops the old views together with
        /// their tap handlers. A null source leaves the layout empty.
        /// </summary>
        void LoadItems()
        {
            Children.Clear();
            if (ItemsSource == null)
            {
                return;
            }

            int index = 0;
            foreach (TileItem item in ItemsSource)
            {
                View itemView = CreateItemView(item);
                // Copied per item so each handler keeps its own index. Capturing index itself
                // would make every tile report the final count. The index counts hidden tiles too,
                // so SelectedIndex is the position in ItemsSource, not on screen.
                int itemIndex = index++;
                var tapGesture = new TapGestureRecognizer();
                tapGesture.Tapped += (sender, e) => SelectedIndex = itemIndex;
                itemView.GestureRecognizers.Add(tapGesture);
                Children.Add(itemView);
            }
        }

        /// <summary>
        /// The view shown for one item.
        /// </summary>
        protected virtual View CreateItemView(TileItem item)
        {
            // The cast fails unless MenuTileView creates a MenuTileViewModel as its
            // BindingContext. Subclasses replace the view by overriding this method.
            var tileView = new MenuTileView();
            ((MenuTileViewModel)tileView.BindingContext).Item = item;
            return tileView;
        }

        #endregion

        #region --Layout--

        /// <summary>
        /// The number of columns that fit the width and the side of one square cell.
        /// </summary>
        int Columns(double width, out double cellSize)
        {
            // Hidden tiles take no cell and do not widen the columns.
            List<View> visibleChildren = Children.Where(child => child.IsVisible).ToList();
            double itemWidth = 0;
            foreach (View child in visibleChildren)
            {
                // Each tile is measured without limits. The widest one sets the column count for
                // all tiles, so one wide tile reduces the columns.
                itemWidth = Math.Max(itemWidth, child.Measure(double.PositiveInfinity, double.PositiveInfinity).Request.Width);
            }

            // Starts from the item count, so a few items never get more columns than items. At
            // least 1, so an empty layout still divides safely.
            int columns = Math.Max(1, visibleChildren.Count);
            if (!double.IsInfinity(width))
            {
                // Adding one spacing to the width counts n tiles with n-1 gaps. For example, width
                // 340, spacing 10 and widest tile 100 give (350 / 110) = 3.18, so 3 columns.
                columns = Math.Max(1, Math.Min(columns, (int)((width + ColumnSpacing) / (itemWidth + ColumnSpacing))));
                // Cells stretch to fill the row. (340 - 2 * 10) / 3 = 106.67, and the cell is
                // square, so that is also its height.
                cellSize = (width - (columns - 1) * ColumnSpacing) / columns;
            }
            else
            {
                // With unbounded width every tile goes on one row, each as wide as the widest
                // tile.
                cellSize = itemWidth;
            }
            return columns;
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            int count = Children.Count(child => child.IsVisible);
            int columns = Columns(widthConstraint, out double cellSize);
            // Ceiling division: 7 tiles in 3 columns need 3 rows. No tiles give 0 rows and 0
            // height.
            int rows = (count + columns - 1) / columns;
            // Spans only the columns in use, so 2 tiles in a 3-column fit request 2 cells and one
            // gap.
            double width = Math.Min(count, columns) * cellSize + Math.Max(0, Math.Min(count, columns) - 1) * ColumnSpacing;
            // With the example above, 3 rows come to 3 * 106.67 + 2 * 10 = 340.
            double height = rows * cellSize + Math.Max(0, rows - 1) * RowSpacing;
            return new SizeRequest(new Size(width, height));
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            // Recomputed from the width actually given, which can differ from the measure
            // constraint.
            int columns = Columns(width, out double cellSize);
            int position = 0;
            foreach (View child in Children.Where(child => child.IsVisible))
            {
                // Fills row by row. position counts visible tiles only, so hidden tiles leave no
                // gap. For example, position 4 in 3 columns is row 1, column 1.
                int row = position / columns;
                int column = position % columns;
                // LayoutChildIntoBoundingRegion applies the tile's own layout options and margin
                // inside its square cell.
                LayoutChildIntoBoundingRegion(child, new Rectangle(x + column * (cellSize + ColumnSpacing), y + row * (cellSize + RowSpacing), cellSize, cellSize));
                position++;
            }
        }

        #endregion
    }
}
