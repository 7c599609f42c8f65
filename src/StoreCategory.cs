//The server's StoreCategory numbers of store items.
public enum StoreCategory
{
	/// <summary>
	/// The numbers are the server's categories; keep them if the order changes.
	/// </summary>
	Boosts = 0,
	Avatars = 1,
	Gifts = 2,
	InApp = 3
}
