/*
 * Holds one request received through Facebook: its sender's name and id, the request id, and what
 * it carries. The four-argument constructor reads type, item and amount as integers from a JSON
 * payload and casts type and item to their enums.
 */
using UnityEngine;
using Facebook.Unity;

public class FacebookMessage
{
    public string sender;
    public string senderId;
    public string id;

    public RequestType type;
    public RequestItem item;
    public int amount;

    public bool fake;

    public FacebookMessage()
    {
    }

    public FacebookMessage(string dataString, string sender, string senderId, string id)
    {
        WyrmTale.JSON json = new WyrmTale.JSON();
        json.serialized = dataString;

        this.type = (RequestType)json.ToInt("type");
        this.item = (RequestItem)json.ToInt("item");
        this.amount = json.ToInt("amount");

        this.sender = sender;
        this.senderId = senderId;
        this.id = id;
    }
}
