/*
 * Base component for loadable modules. Init marks it initialised, GetData returns a status text,
 * and subclasses set isDone when their data arrives.
 */
using UnityEngine;


namespace Galranix{
public class Module : MonoBehaviour {
		
	protected bool initted = false;
	protected bool isDone = false;

	#region Virtual methods

	public virtual void Init(){
		initted = true;
	}

	public virtual bool Inited(){
		return initted;
	}

	public virtual string GetData(){
		return string.Empty;
	}

	public virtual bool IsDone(){
		return isDone;
	}

      #endregion
}

}
