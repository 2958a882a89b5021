/*
 * Static helpers for the level server, avatar names and arrays, plus one instance that survives
 * scene loads and handles incoming links. apiURL builds each server address from a base URL and an
 * MD5 of the API key joined with a day-based timestamp, so the address changes once per day.
 * urlHandler routes a loadlevel link to loadLevel. loadLevel checks reachability and the server
 * before saving the level ID and switching scenes.
 */
using UnityEngine;
using System.Collections;

using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Net.Security;
using System.Linq;
using System.Text.RegularExpressions;

using System.Collections.Generic;

public class PPUtil : MonoBehaviour
{
  private static Dictionary<string,int> ch;

  // Use this for initialization
  void Awake () {
    DontDestroyOnLoad(transform.gameObject);
  }

  /// <summary>
  /// Appends getTimestamp to the input before hashing, so equal inputs give the same hash only
  /// within one day. The result is 32 lowercase hex digits.
  /// </summary>
  public static string CalculateMD5Hash(string input)
  {
    // step 1, calculate MD5 hash from input
    string timestamp = getTimestamp().ToString();
    MD5 md5 = System.Security.Cryptography.MD5.Create();

    string newStr = input + timestamp;
    byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(newStr);
    byte[] hash = md5.ComputeHash(inputBytes);

    // step 2, convert byte array to hex string
    string sb = BitConverter.ToString(hash).Replace("-", string.Empty).ToLower();

    // return the combined hash
    return sb;
  }

  /// <summary>
  /// The server's address and key are settings (OBTEDOR_API_URL, OBTEDOR_API_KEY), not code; the
  /// address defaults to the server over HTTPS.
  /// </summary>
  public static string apiURL(string path)
  {
    string apikey = CalculateMD5Hash(Environment.GetEnvironmentVariable("OBTEDOR_API_KEY") ?? "YOUR_API_KEY");
    return (Environment.GetEnvironmentVariable("OBTEDOR_API_URL") ?? "https://api.levelbuilder.example/v1/") + apikey + path;
  }

  public static int getTimestamp()
  {
    // Built from DateTime.Today, which is local midnight, so every call within one day returns the
    // same value.
    return ((int)System.DateTime.Today.Subtract (new System.DateTime(1970, 1, 1)).TotalSeconds - 7493) + 21600;
  }

  public static string avatarSprite(string avatarName)
  {
    if(avatarName == "NONE")
    {
      return "avatar_finn_1";
    }

    string sprite = string.Empty;
    // Each capital, and then each digit, gets a leading underscore before lowercasing. For
    // example, RedKnight2 becomes _Red_Knight2 and then avatar_red_knight_2. The last step joins
    // b_m_o back into bmo.
    avatarName = Regex.Replace(avatarName, "[A-Z]", "_$&");
    sprite = "avatar"+ Regex.Replace(avatarName, "[0-9]", "_$&").ToLower();
    sprite = Regex.Replace(sprite, "b_m_o", "bmo");
    return sprite;
  }

  public void urlHandler(string urlToHandle)
  {
    Debug.Log("HANDLING: " + urlToHandle);
    string[] fragments = urlToHandle.Split('/');
    
      switch (fragments[2])
      {
        default:
          Debug.Log("no handler for: " + fragments[2]);
          break;

        case ("loadlevel"):
          StartCoroutine(loadLevel(fragments[3]));
          break;
      }
  }

  private bool hasInternet()
  {
    bool retVal = true;
    switch (Application.internetReachability)
    {
      case NetworkReachability.NotReachable:
      retVal = false;
      break;
    }
    return retVal;
  }

  private bool hasAPIServer()
  {   
    string request = apiURL("/users?limit=1");

    try
    {
      HttpWebRequest ping = (HttpWebRequest)WebRequest.Create(request);
      // GetResponse throws WebException for most error statuses, and the catch below turns that
      // into false.
      HttpWebResponse pingResponse = (HttpWebResponse)ping.GetResponse();

      if(pingResponse.StatusCode == HttpStatusCode.OK)
      {
        pingResponse.Close();
        return true;
      }
      else
      {
        pingResponse.Close();
        return false;
      }
    }
    catch(WebException)
    {
      return false;
    }
  }

  private IEnumerator loadLevel(string levelID)
  {
    if(!hasInternet())
    {
      Application.LoadLevel("TitleScreen");
      yield break;
    }

    // The server is asked off the main thread, so a slow server does not freeze the game.
    System.Threading.Tasks.Task<bool> serverCheck = System.Threading.Tasks.Task.Run(() => hasAPIServer());
    while(!serverCheck.IsCompleted)
    {
      yield return null;
    }

    if(serverCheck.Result)
    {
      // The level ID is stored in PlayerPrefs under loadLevel and saved before the Arcade scene
      // loads.
      PlayerPrefs.SetString("loadLevel", levelID);
      PlayerPrefs.Save();
      Application.LoadLevel("Arcade");
    }
    else
    {
      Application.LoadLevel("TitleScreen");
    }
  }

  public static bool ArrayContains( string[] array, string item )
  {
    for ( int i = 0; i < array.Length; i++ )
      if (array[i] == item)
        return true;
    return false;
  }

  public static string[] MergeArrays( string[] a1, string[] a2 )
  {
    string[] merged = new string[a1.Length + a2.Length];
    a1.CopyTo( merged, 0 );
    a2.CopyTo( merged, a1.Length );
    return merged;
  }

  public static IEnumerable<T> TakeRandom<T>(IEnumerable<T> source, int count) 
  {
    // Copies the source first, so the shuffle never reorders the caller's data. A count above the
    // length is capped, and a count of zero or less yields nothing.
    var copy = source.ToArray();
    return ShuffleInternal(copy, count).Take(Math.Min(count, copy.Length));
  }

  /// <summary>
  /// A partial Fisher–Yates shuffle: only the first min(count, length) slots receive random picks.
  /// Take then trims the rest of the returned array.
  /// </summary>
  private static IEnumerable<T> ShuffleInternal<T>(T[] array, int count)
  {
    var rng = new System.Random();
    for (int n = 0; n < Math.Min(count, array.Length); n++)
    {
      // NB, Next's upper bound is exclusive; k may be n, so an element can stay.
      int k = rng.Next(n, array.Length);
      T t = array[n];
      array[n] = array[k];
      array[k] = t;
    }
    return array;
  }

  public static string AspectRatio(int x, int y)
  {
    double ratio = (double)x / (double)y;
    float ratioDecimal = (float)x / (float)y;

    // 1920 by 1080 gives about 1.78, which maps to 16:9. 1024 by 768 gives about 1.33, and any
    // ratio up to 1.7 maps to 4:3.
    if(ratio > 1.7)
      return "16:9";

    return "4:3";
  }
}
