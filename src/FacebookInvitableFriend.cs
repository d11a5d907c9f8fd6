/*
 * Extends Friend with first and last name fields for an invitable Facebook contact.
 */
using UnityEngine;
using Facebook.Unity;

public class FacebookInvitableFriend : global::Friend
{
    public string firstName;
    public string lastName;

    public FacebookInvitableFriend()
    {

    }
}
