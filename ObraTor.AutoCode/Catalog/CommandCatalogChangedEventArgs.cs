/*
 * Holds a catalog item name and a CommandCatalogChangeType for one change; both stay readable and
 * writable after construction.
 */
using ObraTor.AutoCode.Commands;

namespace ObraTor.AutoCode.Catalog
{
    public class CommandCatalogChangedEventArgs
    {
        private string _itemName;
        private CommandCatalogChangeType _changeType;

        /// <summary>
        /// Internal, so only code in this assembly creates these; the values are stored as given, a
        /// null name included.
        /// </summary>
        internal CommandCatalogChangedEventArgs(string itemName, CommandCatalogChangeType changeType)
        {
            _itemName = itemName;
            _changeType = changeType;
        }

        public string ItemName
        {
            get
            {
                return _itemName;
            }
            set
            {
                _itemName = value;
            }
        }

        public CommandCatalogChangeType ChangeType
        {
            get
            {
                return _changeType;
            }
            set
            {
                _changeType = value;
            }
        }
    }
}
