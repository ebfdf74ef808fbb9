/*
 * Holds one lazily created shared instance; the private constructor stops code outside the class
 * from making others.
 */
namespace EvleDor {
	public class MessageBroadcaster {
		private static MessageBroadcaster _broadcaster;
		public static MessageBroadcaster Instance {
			get {
				if (_broadcaster == null) {
					_broadcaster = new MessageBroadcaster ();
				}
				return _broadcaster;
			}
		}

		private MessageBroadcaster ()
		{
		}
	}
}
