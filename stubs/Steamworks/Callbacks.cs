// Stand-in for Steamworks.NET (namespace Steamworks): CallResult<T> and Callback<T>. Steam is not
// reachable, so every call result completes at once as an I/O failure and no callback ever fires.
using UnityEngine;

namespace Steamworks
{
    public sealed class CallResult<T> where T : struct
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private APIDispatchDelegate func;

        public static CallResult<T> Create(APIDispatchDelegate func = null)
        {
            return new CallResult<T>(func);
        }

        public CallResult(APIDispatchDelegate func = null)
        {
            this.func = func;
        }

        /// <summary>
        /// The call behind hAPICall could not reach Steam, so its result arrives now with
        /// bIOFailure = true.
        /// </summary>
        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            if (func != null)
            {
                this.func = func;
            }
            Debug.Log("Steamworks: CallResult<" + typeof(T).Name + ">.Set -> completed with ioFailure = true (Steam not reachable)");
            if (this.func != null)
            {
                this.func(default(T), true);
            }
        }
    }

    public sealed class Callback<T> where T : struct
    {
        public delegate void DispatchDelegate(T param);

        private DispatchDelegate func;

        public static Callback<T> Create(DispatchDelegate func)
        {
            return new Callback<T>(func);
        }

        public Callback(DispatchDelegate func)
        {
            // Kept only: without Steam no broadcast of T ever arrives.
            this.func = func;
            Debug.Log("Steamworks: Callback<" + typeof(T).Name + ">.Create");
        }
    }
}
