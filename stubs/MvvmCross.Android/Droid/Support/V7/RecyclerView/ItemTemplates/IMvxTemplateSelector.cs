// Stand-in for MvvmCross's recycler view template selector: picks the item layout of each row from its view model.
namespace MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates
{
    public interface IMvxTemplateSelector
    {
        int GetItemViewType(object forItemObject);

        int GetItemLayoutId(int fromViewType);
    }
}
