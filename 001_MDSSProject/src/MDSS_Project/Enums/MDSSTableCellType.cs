/*
 * Names three table cell kinds, backed by int values zero to two.
 */
namespace MDSS_Project
{
    public enum MDSSTableCellType : int
    {
        text,
        image,
        local_image
    }
}
