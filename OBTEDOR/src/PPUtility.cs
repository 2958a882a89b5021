using UnityEngine;
using System.Collections;
using System;

public class PPUtility : MonoBehaviour
{

    void Awake()
    {

    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Waits timeout seconds (default 0.2), then runs action. A null action just waits.
    /// </summary>
    public IEnumerator tweenWait(GameObject sender, Action action = null, float timeout = 0.2f)
    {
        yield return new WaitForSeconds(timeout);

        if(action != null)
        {
            action();
        }
    }
}
