// Stands in for Caliburn.Micro 1.x, which no package registry here serves.
using System.Collections.ObjectModel;
using System.Linq;

namespace Caliburn.Micro
{
    public class Conductor<T> : Screen where T : class
    {
        public class Collection
        {
            /// <summary>
            /// Keeps its items and has one of them active at a time.
            /// </summary>
            public class OneActive : Screen
            {
                private T mActiveItem;

                public OneActive()
                {
                    Items = new ObservableCollection<T>();
                }

                public ObservableCollection<T> Items { get; private set; }

                /// <summary>
                /// Read-only in this stub; Caliburn.Micro also lets ActiveItem be set, which
                /// activates the item.
                /// </summary>
                public T ActiveItem
                {
                    get { return mActiveItem; }
                }

                public void ActivateItem(T item)
                {
                    if (item == null || item == mActiveItem)
                        return;

                    var previous = mActiveItem as IScreen;
                    if (previous != null)
                        previous.Deactivate(false);

                    if (!Items.Contains(item))
                        Items.Add(item);

                    mActiveItem = item;

                    var screen = item as IScreen;
                    if (screen != null && IsActive)
                        screen.Activate();

                    NotifyOfPropertyChange("ActiveItem");
                }

                protected override void OnActivate()
                {
                    var screen = mActiveItem as IScreen;
                    if (screen != null)
                        screen.Activate();
                }

                /// <summary>
                /// Closing leaves Items filled in this stub, whereas Caliburn.Micro clears them.
                /// </summary>
                protected override void OnDeactivate(bool close)
                {
                    var screen = mActiveItem as IScreen;
                    if (screen != null)
                        screen.Deactivate(close);

                    // Closing closes the items left inactive too, as Caliburn.Micro does.
                    if (close)
                        foreach (var item in Items.OfType<IScreen>().Where(x => x != screen))
                            item.Deactivate(true);
                }
            }
        }
    }
}
