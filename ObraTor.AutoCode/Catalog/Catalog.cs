/*
 * Defines the kinds of command-catalog change and the handler signature for announcing them.
 */
namespace ObraTor.AutoCode.Catalog
{
	public enum CommandCatalogChangeType
	{
		FolderAdded,
		FileAdded,
		FileRemoved,
		Refreshed
	}

	public delegate void 	CommandCatalogChangedHandler(object source, CommandCatalogChangedEventArgs args);

}
