/*
 * Removes the command parameter from the given ObservableCollection, so views bound to that
 * collection see the item disappear.
 */
using System.Collections.ObjectModel;

namespace RalleVan
{
    internal class RemoveCommand<T> : BasicCommand
    {
        private readonly ObservableCollection<T> collection;

        public RemoveCommand(ObservableCollection<T> collection)
        {
            this.collection = collection;
            SetCanExecute(true); // always can execute
        }

        public override void Execute(object parameter)
        {
            // A parameter that is not a T throws InvalidCastException.
            var value = (T)parameter;
            collection.Remove(value);
        }
    }
}
