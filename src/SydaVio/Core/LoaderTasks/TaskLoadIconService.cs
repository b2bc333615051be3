/*
 * Finds the scene Image named InteractTimeFill, stores it on GameController as InteractTimeIcon
 * and hides its parent object. The scene must contain that object, since GetComponent is called on
 * the Find result.
 */
using UnityEngine;
using UnityEngine.UI;
namespace SydaVio.Core.LoaderTasks
{
	public class TaskLoadIconService : BaseLoaderTask
	{
	    public TaskLoadIconService()
	    {
	        
	    }
	    public override int Tick()
	    {
	        GameController.instance.InteractTimeIcon = GameObject.Find("InteractTimeFill").GetComponent<Image>();
	        GameController.instance.InteractTimeIcon.transform.parent.gameObject.SetActive(false);
	        
			return 100;
	    }
	}
}
