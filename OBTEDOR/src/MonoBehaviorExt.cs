/*
 * Lets a Unity coroutine hand back a typed result. StartCoroutine<T> wraps the caller's enumerator
 * in InternalRoutine, which steps it and passes each yield on to Unity. The first yielded object
 * whose runtime type is exactly T ends the wrapper and becomes Value. A thrown exception also ends
 * the wrapper and is rethrown when Value is read. Until either happens, Value is default(T).
 */
using System;
using System.Collections;
using UnityEngine;

public class Coroutine<T>
{
  private T returnVal; 
  private Exception e;
  public Coroutine()
  {}
  public UnityEngine.Coroutine coroutine;
  public T Value
  { 
    get 
    {
      if (e != null) throw e; //Might as well helpfully raise exceptions from the inner coroutine for convenience
      return returnVal; 
    } 
  }
  
  public System.Collections.IEnumerator InternalRoutine(System.Collections.IEnumerator coroutine)
  {
    while(true)
    {
      try
      {
        if(!coroutine.MoveNext())
        {
          break;
        }
      }
      catch(Exception e)
      {
        this.e = e;
        break;
      }
      object yielded = coroutine.Current;
      if(yielded!=null && yielded.GetType()==typeof(T))
      {
        returnVal = (T)yielded;
        yield break;
      }
      else
        yield return coroutine.Current;
    }
  }
}

public static class MonoBehaviorExt
{
  public static Coroutine<T> StartCoroutine<T>(this MonoBehaviour obj, IEnumerator coroutine)
  {
    var c = new Coroutine<T>();
    c.coroutine = obj.StartCoroutine(c.InternalRoutine(coroutine));
    return c;
  }
}
