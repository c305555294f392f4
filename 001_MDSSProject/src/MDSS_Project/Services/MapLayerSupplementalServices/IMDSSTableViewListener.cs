/*
 * Data source a table view queries for its shape and contents. It supplies column and row counts,
 * headers, column widths, and each cell's type, text, image URL, tooltip and color. It can
 * optionally group columns under colored superheaders, and it names the row to start at. Colors
 * are returned as integer arrays.
 */
namespace MDSS_Project
{

    public interface IMDSSTableViewListener
    {
        int NumberOfColumns();
        int NumberOfRows();
        string HeaderForColumn(int column);
        string HeaderForRow(int row);
        int WidthForColumn(int column);
        MDSSTableCellType TypeForCell(int column, int row);
        string TextForCell(int column, int row);
        string ImageURLForCell(int column, int row);
        bool HasSuperheaders();
        int SuperheaderCount();
        int CellWidthForSuperheader(int superheader);
        string TitleForSuperheader(int superheader);
        int[] ColorForSuperheader(int superheader);
        int InitialRow();
        /// <summary>
        /// Both per-cell lookups take an optional category that, when given, is passed instead of
        /// the default null.
        /// </summary>
        string TooltipForCell(int column, int row, string forceCategory = null);
        int[] ColorForCell(int column, int row, string forceCategory = null);
    }
}
