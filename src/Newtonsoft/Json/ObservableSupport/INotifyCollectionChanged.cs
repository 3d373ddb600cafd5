/*
 * Exposes a CollectionChanged event that uses NotifyCollectionChangedEventHandler delegates.
 */
namespace Newtonsoft.Json.ObservableSupport
{
	public interface INotifyCollectionChanged
	{
		event NotifyCollectionChangedEventHandler CollectionChanged;
	}
}
