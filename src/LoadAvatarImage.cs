/*
 * Downloads the player's or opponent's avatar from the address in SceneData and shows it as the
 * texture of this object's RawImage, pausing the coroutine until the download ends.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class LoadAvatarImage : MonoBehaviour
{
    public bool loadOpponent = false;

    public IEnumerator LoadAvatar()
    {
      System.Console.Write("Loading Avatars");
      string avatar = null;
      // An empty address leaves avatar null, so nothing is downloaded.
      if (loadOpponent && SceneData.oppAvatar != string.Empty)
      {
        avatar = SceneData.oppAvatar;
      }
      else if(!loadOpponent && SceneData.myAvatar != string.Empty)
      {
        avatar = SceneData.myAvatar;
      }
      if (avatar != null)
      {
        System.Console.Write("Loading Avatar: " + avatar);
        RawImage image = gameObject.GetComponent<RawImage>();
        WWW www = new WWW(avatar);
        // Resumes only after the download finishes, so the texture below is complete.
        yield return www;
        System.Console.Write("LOADED avatar: " + avatar);
        image.texture = www.texture;
        www.Dispose();
      }
    }
}
