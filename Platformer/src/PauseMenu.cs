/*
 * A MonoBehaviour with no fields or methods, so attaching it does nothing.
 */
using UnityEngine;
using ArabicSupport;

public class PauseMenu : MonoBehaviour 
{	
	
}
