/*
 * Holds profile fields for one Facebook friend; level defaults to -1 and gender to "N/A".
 */
using UnityEngine;
using Facebook.Unity;

public class FacebookFriend : global::Friend
{
    public string firstName;
    public string lastName;
    public string birthDate;
    public string email;
    public int level = -1;
    public string gender = "N/A";

    public FacebookFriend()
    {

    }
}
