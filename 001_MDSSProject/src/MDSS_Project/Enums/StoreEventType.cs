/*
 * Names three store change kinds: insert, upsert and delete of entries.
 */
namespace MDSS_Project
{
	public enum StoreEventType
	{
		Insert,
		Upsert,
		Delete
	}
}
