/*
 * Keeps its object across scene loads and posts a username and app ID to the signed-request
 * endpoint through the REST component beside it, passing the parsed JSON reply to onSuccess.
 */
using UnityEngine;
using LitJson;

public class BQServer : MonoBehaviour
{
    REST _restAPI;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);

        _restAPI = GetComponent<REST>();
    }
    
    public void openedCreateSignedRequest(string username, string appID, Utils.AnonJsonDataReplyFunction onSuccess, Utils.AnonFunction onFail)
    {
        _restAPI.doPost(Game.instance.serverConfig.bqAPIEndPoint+"create_signedrequest.php", Utils.Hash("username", username, "app_id", appID), delegate(object reply) {
            if (onSuccess != null) { onSuccess(JsonMapper.ToObject(reply as string)); }
        }, delegate(object reply) {
            if (onFail != null) { onFail(onFail); }
        });
    }
}
