/*
 * Holds a segment identifier that only this class itself can assign.
 */
namespace MDSS_Project.Models
{
    public class ManualReportViewModelParameter
    {
        public string SegmentIdent { get; private set; }

        public ManualReportViewModelParameter()
        {
        }
    }
}
