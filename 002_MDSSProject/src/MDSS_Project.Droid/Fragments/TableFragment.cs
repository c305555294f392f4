/*
 * Draws a TableViewModel's table as nested LinearLayouts once the view model reports it is loaded.
 * OnCreateView either builds the table at once on the UI thread or waits for IsLoaded to turn
 * true. LoadTable then asks the view model's TableViewListener for headers, colors, text and image
 * names. It adds one horizontal row per table row to the table container, and layout weights let
 * the cells share each row's width.
 */
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using static Android.Widget.LinearLayout;

namespace MDSS_Project.Droid
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, true)]
    public class TableFragment : BaseFragment<TableViewModel>
    {
        protected override int FragmentId => Resource.Layout.fragment_table;

        private LinearLayout TableGrid;
        private System.ComponentModel.PropertyChangedEventHandler LoadedChanged;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = base.OnCreateView(inflater, container, savedInstanceState);

            TableGrid = view.FindViewById<LinearLayout>(Resource.Id.table);
            // Already loaded means the table is built right away; otherwise the handler is kept in
            // a field so OnDestroyView can detach that same delegate.
            if (ViewModel.IsLoaded)
            {
                Activity.RunOnUiThread(LoadTable);
            }
            else
            {
                LoadedChanged = (sender, args) =>
                {
                    // Only IsLoaded becoming true triggers a build; other property changes are
                    // ignored. Activity can be null after the fragment detaches, hence the
                    // null-conditional call.
                    if (args.PropertyName == nameof(TableViewModel.IsLoaded) && ViewModel.IsLoaded)
                    {
                        Activity?.RunOnUiThread(LoadTable);
                    }
                };
                ViewModel.PropertyChanged += LoadedChanged;
            }

            return view;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // When the table was built immediately, LoadedChanged is still null, and removing a
            // null handler has no effect.
            ViewModel.PropertyChanged -= LoadedChanged;
        }

        // A superheader row where the listener has one, a header row, then one row per data row; the first cell of each
        // row is its row header (column -1).
        private void LoadTable()
        {
            var listener = ViewModel.TableViewListener;
            // Without a listener there is nothing to draw. Rows already in the container mean the
            // table was built, so a second call does not duplicate it.
            if (listener == null || TableGrid.ChildCount > 0)
            {
                return;
            }
            if (listener.HasSuperheaders())
            {
                // The superheader row starts with an empty corner cell above the row-header
                // column. Each superheader's width is used as its layout weight, so a width of 3
                // takes as much room as three weight-1 cells below it.
                var superheaders = AddRow();
                AddCell(superheaders, "", null);
                for (int superheader = 0; superheader < listener.SuperheaderCount(); superheader++)
                {
                    AddCell(superheaders, listener.TitleForSuperheader(superheader), listener.ColorForSuperheader(superheader), listener.CellWidthForSuperheader(superheader));
                }
            }
            var header = AddRow();
            // This empty first cell keeps each column header above its data column, past the
            // row-header column.
            AddCell(header, "", null);
            for (int column = 0; column < listener.NumberOfColumns(); column++)
            {
                AddCell(header, listener.HeaderForColumn(column), null);
            }
            for (int row = 0; row < listener.NumberOfRows(); row++)
            {
                var rowLayout = AddRow();
                // The row header takes its background from ColorForCell with column -1.
                AddCell(rowLayout, listener.HeaderForRow(row), listener.ColorForCell(-1, row));
                for (int column = 0; column < listener.NumberOfColumns(); column++)
                {
                    // Image cells show an icon; every other cell type is shown as text.
                    if (listener.TypeForCell(column, row) == MDSSTableCellType.image)
                    {
                        AddImage(rowLayout, listener.ImageURLForCell(column, row), listener.ColorForCell(column, row));
                    }
                    else
                    {
                        AddCell(rowLayout, listener.TextForCell(column, row), listener.ColorForCell(column, row));
                    }
                }
            }
        }

        private LinearLayout AddRow()
        {
            var rowLayout = new LinearLayout(Activity);
            rowLayout.LayoutParameters = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent, 0f);
            rowLayout.Orientation = Orientation.Horizontal;
            TableGrid.AddView(rowLayout);
            return rowLayout;
        }

        /// <summary>
        /// A width of 0 with weight `cells` shares the row by weight: a row header plus 4 columns,
        /// each at weight 1, gives each cell a fifth of the width. A color needs at least three
        /// entries (red, green, blue); a null or shorter array gives white.
        /// </summary>
        private void AddCell(LinearLayout rowLayout, string text, int[] rgb, int cells = 1)
        {
            var cell = new TextView(Activity);
            cell.LayoutParameters = new LinearLayout.LayoutParams(0, LayoutParams.WrapContent, cells);
            cell.TextSize = 12f;
            cell.Gravity = GravityFlags.Center;
            cell.Text = text;
            cell.SetTextColor(Color.Black);
            cell.SetBackgroundColor(rgb != null && rgb.Length >= 3 ? Color.Rgb(rgb[0], rgb[1], rgb[2]) : Color.White);
            rowLayout.AddView(cell);
        }

        // The icon of an image cell is the app's mipmap named as the file of its URL, as the calendar shows it.
        private void AddImage(LinearLayout rowLayout, string url, int[] rgb)
        {
            var image = new ImageView(Activity);
            image.LayoutParameters = new LinearLayout.LayoutParams(0, LayoutParams.WrapContent, 1f);
            // Only the file name without extension is used. For example, a URL ending in
            // wx_snow.png looks up the mipmap named wx_snow.
            image.SetImageResource(Activity.Resources.GetIdentifier(System.IO.Path.GetFileNameWithoutExtension(url), "mipmap", Activity.PackageName));
            image.SetBackgroundColor(rgb != null && rgb.Length >= 3 ? Color.Rgb(rgb[0], rgb[1], rgb[2]) : Color.White);
            rowLayout.AddView(image);
        }
    }
}
