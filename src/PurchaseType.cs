/// <summary>
/// What a store purchase gives: the three currencies, the no-ads and lives items, or a vehicle.
/// None is an unknown shop parameter. Declared in the global namespace, so it wins over the store
/// SDK's own PurchaseType in files that import Soomla.Store.
/// </summary>
public enum PurchaseType
{
	None,
	Coins,
	Hints,
	Donuts,
	NoADs,
	LifeRefill,
	LivesExtend,
	LivesUnlimited,
	Vehicle
}
