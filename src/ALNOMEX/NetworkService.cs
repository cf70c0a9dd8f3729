/*
 * Static front for one backend created by Init, which also installs the command id generator.
 * Requests and session id changes throw until Init has run. Resetting the session first sends
 * queued one-way commands synchronously, then clears the id, so IsSessionIntialized reports false.
 */
using System;

namespace ALNOMEX
{
	public class NetworkService
	{
		private static IBackend _backend = null;
        
        private class IdSequence : ISequentalIdGenerator
        {
            public IdSequence()
            {
            }

            /// <summary>
            /// Command ids come from a counter in PlayerPrefs that is read, incremented and written
            /// back on each call. Ids therefore keep growing across restarts, and the first call
            /// returns 1 when nothing is stored.
            /// </summary>
            public long GetNextId()
            {
                string keyName = "seq.id.78235789sefjl";
                int value = PlayerPrefs.GetInt(keyName);
                ++value;
                PlayerPrefs.SetInt(keyName, value);
                return value;
            }
        }
        
        public static bool isServerMaintenance;

		public NetworkService ()
		{
		}

		public static void Init( IBackendProvider provider, string url, int timeout = 15000 )
		{
			if ( provider == null )
			{
				throw new ArgumentNullException( "provider" );
			}

			// A second Init is refused only while playing; outside play mode it replaces the
			// backend.
			if ( UnityEngine.Application.isPlaying && _backend != null )
			{
				throw new InvalidOperationException( "Already initialized." );
			}

			_backend = provider.Create( url, timeout );
			Command.SetupIdGenerator( new IdSequence() );
		}

		public static IAsyncResult InvokeAsync( CommandsPack commands, Action<BackEndResult> onResult, bool commandTypeAsync )
		{
			if ( _backend == null )
			{
				throw new InvalidOperationException( "Call Init first" );
			}
			return _backend.InvokeAsync( commands, onResult, commandTypeAsync );
		}

		public static BackEndResult Invoke( CommandsPack commands )
		{
			if ( _backend == null )
			{
				throw new InvalidOperationException( "Call Init first" );
			}
			return _backend.Invoke( commands );
		}

		public static void SetupSessionIdentifier( string sid )
		{
			if ( _backend == null )
			{
				throw new InvalidOperationException( "Call Init first" );
			}
			_backend.SessionIdentifier = sid;
		}

		public static void SetupUserIdentifier( string uid )
		{
			if ( _backend != null )
			{
				_backend.UserIdentifier = uid;
			}
		}

		public static void ResetSessionIdentifier()
		{
			if ( _backend == null )
			{
				throw new InvalidOperationException( "Call Init first" );
			}
			BackEndRequest.SendAllOneWayNow();
			_backend.SessionIdentifier = null;
		}

		public static bool IsSessionIntialized
		{
			get
			{
				if ( _backend == null )
				{
					return false;
				}
				return !string.IsNullOrEmpty( _backend.SessionIdentifier );
			}
		}

		public static string sessionId
		{
			get { return _backend != null ? _backend.SessionIdentifier : null; }
		}

		public static bool IsInitialized
		{
			get
			{
				return _backend != null;
			}
		}
	}
}
