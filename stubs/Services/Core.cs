// Stand-in for Unity Services Core (UnityServices.InitializeAsync): a plain local stand-in for the online services' start-up.
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public static class UnityServices
    {
        private static bool initialized;

        internal static bool IsInitialized => initialized;

        /// <summary>Starts the services; completes on a later frame, on the game's thread.</summary>
        public static async Task InitializeAsync()
        {
            await Task.Yield();
            initialized = true;
        }
    }
}
