/*
 * Shows an optional news message once per message id. Start reads the last shown id from
 * PlayerPrefs and downloads a JSON object. If its id is new and its message, url and imageUrl
 * fields are all non-empty, the image is fetched. The text, link and image then go to
 * MainController2 on the "Main Camera" object. The id is saved only after that hand-off, so a
 * message that could not be shown is tried again on the next launch.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class _CheckForNewStuff : MonoBehaviour {

    /// <summary>
    /// "-1" is the default when no id has been stored yet.
    /// </summary>
    string m_lastShownMessageId = "-1";

    string m_message = "NOT DEFINED";
    string m_url = "http://www.news-feed.example/app";
	
    // Use this for initialization
	void Start () {

        m_lastShownMessageId = PlayerPrefs.GetString("lastShownMessageId", "-1");

        StartCoroutine(_DownloadNews());
	}	
	
    private IEnumerator _DownloadNews()
    {
        string url = "http://news-feed.example/app/news.php";

        WWW request = new WWW(url);
        yield return request;

        if (request.error != null)
        {
            Debug.LogError("_CheckForNewStuff::_DownloadNews -> failed to retrieve message: " + request.error);
        }
        else
        {

            if (request.text != null)
            {
                IDictionary root = Json.Deserialize(request.text) as IDictionary;

                // If the text does not parse to a dictionary, root is null and objectId is null,
                // so the code logs a format error and stops.
                object objectId = root == null ? null : root["id"];
                if (objectId != null && objectId.ToString().Length > 0)
                {
                    // An id equal to the one already shown ends the coroutine without reading the
                    // other fields.
                    if (m_lastShownMessageId == objectId.ToString())
                    {
                        yield break;
                    }

                    // The new id is kept only in memory here; _DownloadMessageImage persists it
                    // once the message is handed over.
                    m_lastShownMessageId = objectId.ToString();
                }
                else
                {
                    Debug.LogError("_CheckForNewStuff::_DownloadNews -> wrong message format returned: [no or corrupted 'id' field]");
                    yield break;
                }

                object objectMessage = root["message"];
                if (objectMessage != null && objectMessage.ToString().Length > 0)
                {
                    m_message = objectMessage.ToString();
                }
                else
                {
                    Debug.LogError("_CheckForNewStuff::_DownloadNews -> wrong message format returned: [no or corrupted 'message' field]");
                    yield break;
                }

                object objectUrl = root["url"];
                if (objectUrl != null && objectUrl.ToString().Length > 0)
                {
                    m_url = objectUrl.ToString();
                }
                else
                {
                    Debug.LogError("_CheckForNewStuff::_DownloadNews -> wrong message format returned: [no or corrupted 'url' field]");
                    yield break;
                }

                object objectImageUrl = root["imageUrl"];
                if (objectImageUrl != null && objectImageUrl.ToString().Length > 0)
                {
                    // The image is fetched in a separate coroutine, and the message is shown only
                    // once that download finishes.
                    StartCoroutine(_DownloadMessageImage(objectImageUrl.ToString()));
                }
                else
                {
                    Debug.LogError("_CheckForNewStuff::_DownloadNews -> wrong message format returned: [no or corrupted 'imageUrl' field]");
                    yield break;
                }
            }
            else
            {
                Debug.LogError("_CheckForNewStuff::_DownloadNews -> retrieved message is empty!");
            }
        }
    }

    private IEnumerator _DownloadMessageImage(string imageUrl)
    {
        Texture2D image = null;

        if (!imageUrl.StartsWith("http"))
        {
            imageUrl = "http://" + imageUrl;
        }

        imageUrl = imageUrl.Replace(" ", "%20");

        WWW request = new WWW(imageUrl);
        yield return request;

        if (request.error != null)
        {
            Debug.LogError("_CheckForNewStuff::_DownloadMessageImage -> failed to load '" + imageUrl + "': " + request.error);
        }
        else
        {
            image = request.texture;

            GameObject cameraObject = GameObject.Find("Main Camera");
            if (cameraObject != null)
            {
                MainController2 mainControllerScript = (MainController2)(cameraObject.GetComponent( typeof(MainController2) ));
                if (mainControllerScript != null)
                {
                    // The id is stored and saved to disk just before ShowMessage runs, so a failed
                    // download or a missing controller leaves the old id in place.
                    PlayerPrefs.SetString("lastShownMessageId", m_lastShownMessageId);
                    PlayerPrefs.Save();
                    mainControllerScript.ShowMessage(m_message, m_url, image);
                }
                else
                {
                    Debug.LogError("_CheckForNewStuff::_DownloadMessageImage -> failed to show message: cannot find script 'MainController2' attached to 'Main Camera'!");
                }
            }
            else
            {
                Debug.LogError("_CheckForNewStuff::_DownloadMessageImage -> failed to show message: cannot find object 'Main Camera'!");
            }
        }
    }
}
