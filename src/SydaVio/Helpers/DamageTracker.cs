/*
 * Forwards damage-tracking messages and resets to DamageTrackingBridge, and wraps header text in
 * runs of equals signs before sending it.
 */
namespace SydaVio.Helpers{
	public class DamageTracker:UnityEngine.MonoBehaviour{
	    public static void Track(string message){
		    DamageTrackingBridge.Track(message);
		}
	    
	    public static void ResetTrack(){
		    DamageTrackingBridge.ResetTrack();
		}
	    
		public static void TrackHeader(string header){
			DamageTrackingBridge.Track("=========="+header+"=========");
		}
	}	
}
