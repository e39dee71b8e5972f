/*
 * Holds the default Store context and associates it with the app window handle, so Store
 * operations have a window to show UI over.
 */
using Windows.Services.Store;
using WinRT.Interop;

namespace Dornenor.Services
{
    public class StoreContextService
    {
        private bool IsInitialized;
        
        private WindowService WindowService { get; }
        public StoreContext Context { get; }
        
        public StoreContextService(WindowService windowService)
        {
            WindowService = windowService;
            IsInitialized = false;
            Context = StoreContext.GetDefault();
        }
        
        /// <summary>
        /// Repeated calls return early, so only the first one associates the context with the
        /// window handle.
        /// </summary>
        public void Initialize()
        {
            if (IsInitialized)
            {
                return;
            }

            InitializeWithWindow.Initialize(Context, WindowService.Handle);
            
            IsInitialized = true;
        }
    }
}
