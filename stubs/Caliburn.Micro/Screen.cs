// Stands in for Caliburn.Micro 1.x, which no package registry here serves.
namespace Caliburn.Micro
{
    public interface IScreen
    {
        string DisplayName { get; set; }
        bool IsActive { get; }
        void Activate();
        void Deactivate(bool close);
    }

    /// <summary>
    /// A view model with a life: initialized once, then activated and deactivated by its window or conductor.
    /// </summary>
    public class Screen : PropertyChangedBase, IScreen
    {
        private string mDisplayName;

        public Screen()
        {
            mDisplayName = GetType().FullName;
        }

        public string DisplayName
        {
            get { return mDisplayName; }
            set
            {
                mDisplayName = value;
                NotifyOfPropertyChange("DisplayName");
            }
        }

        /// <summary>
        /// Unlike Caliburn.Micro, neither this nor IsActive raises PropertyChanged on change.
        /// </summary>
        public bool IsInitialized { get; private set; }

        public bool IsActive { get; private set; }

        /// <summary>
        /// Raises no Activated event, unlike Caliburn.Micro's Screen, and Deactivate raises no
        /// Deactivated.
        /// </summary>
        public void Activate()
        {
            if (IsActive)
                return;

            if (!IsInitialized)
            {
                IsInitialized = true;
                OnInitialize();
            }

            IsActive = true;
            OnActivate();
        }

        public void Deactivate(bool close)
        {
            if (!IsActive && !(IsInitialized && close))
                return;

            IsActive = false;
            OnDeactivate(close);
        }

        protected virtual void OnInitialize()
        {
        }

        protected virtual void OnActivate()
        {
        }

        protected virtual void OnDeactivate(bool close)
        {
        }
    }
}
