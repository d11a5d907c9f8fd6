/*
 * Turns the player's Facebook messages into a grid of checkable items and applies the checked
 * ones. On each Show, LoadMessages rebuilds the grid from FacebookController's messages. Each
 * item's parameter holds the message id, which AcceptMessage uses to grant the reward and
 * RemoveItem uses to delete the message. The inactive counter, the birthday flag and the grid's
 * cell size are shared across Show, the item callbacks and OnShowComplete. Layout is refreshed
 * after a short delay and whenever the list transform changes.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Facebook.Unity;
using Parse;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public partial class MessagesPopupFB : GridPopup
{
    public Text acceptText;
    public Text acceptAllText;
    /// <summary>
    /// Number of unchecked items; it starts at 0 on Show, which assumes every new item begins
    /// checked.
    /// </summary>
    protected int inactiveMessagesCount = 0;
    protected int img = 0;
    protected Vector2 _initCellSize;
    public Sprite[] avatars;
    public Text noMessages = null;
    public Image balloons = null;
    public RectTransform balloonsTop = null;
    public RectTransform balloonsBot = null;

    public bool AlterateGridItems;
    protected bool isBirthday;

    /// <summary>
    /// Set by callers before a player-initiated open, so that the notification sound is skipped;
    /// Show clears it again.
    /// </summary>
    public static bool OpenedByPlayer = false;

    public override void Show(bool showBlackout)
    {
        inactiveMessagesCount = 0;
        _initCellSize = list.cellSize;
        LoadMessages(showBlackout);

        // The flag is single-use: it is cleared here so that the next automatic open plays the
        // sound again.
        if (OpenedByPlayer) OpenedByPlayer = false;
        else SoundManager.PlaySound(SoundClip.Notification);
        // Deferred by 0.01 seconds so the grid's RectTransform width is up to date before cells
        // are sized from it.
        Invoke("UpdateItemsView", 0.01f);
    }

    private void LoadMessages(bool showBackout)
    {
        Debug.Log("Start loading messages");
        Debug.Log("Ready");
        base.Show(showBackout);

        // When this returns null, the old items stay in place and only the labels below are
        // updated.
        List<FacebookMessage> messages = FacebookController.GetMessages();

        int messagesCount = 0;
        if (messages != null)
        {
            // Clears through base.RemoveItem, so rebuilding the list never deletes messages from
            // FacebookController.
            ClearMessages();

            // Counts only the items actually added, so the shading below follows the displayed
            // positions even when messages are skipped.
            int index = 0;
            foreach (FacebookMessage message in messages)
            {
                var title = string.Empty;
                var caption = string.Empty;
                var parameter = string.Empty;

                bool addToList = false;

                if (message.item == RequestItem.Life)
                {
                    Debug.Log("That's life");
                    if (message.type == RequestType.Seek)
                    {
                        Debug.Log("Life request");
                        title = "Help your friend!";
                        caption = message.sender + " asks you for a life!";
                        parameter = message.id;
                        addToList = true;

                        // Life requests and life gifts are always listed.
                        messagesCount++;
                    }
                    else
                    {
                        Debug.Log("Life response");
                        title = "You got a gift!";
                        caption = message.sender + " gave you a life!";
                        parameter = message.id;
                        addToList = true;

                        messagesCount++;
                    }
                }

                if (message.item == RequestItem.Invite)
                {
                    Debug.Log("That's invite");
                    if (message.type == RequestType.Send)
                    {
                        Debug.Log("Accepted");
                        title = "You got 60 coins!";
                        caption = message.sender + " joined the game!";
                        parameter = message.id;
                        // An invite acceptance is listed only when the controller allows a reward
                        // for this sender, but messagesCount still counts it.
                        addToList = manager.controller.ShouldReceiveInviteReward(
                            message.senderId);

                        messagesCount++;
                    }

                    if (message.type == RequestType.Seek)
                    {
                        Debug.Log("Waiting for me");
                        // NOOP now;
                    }
                }

                if (message.item == RequestItem.Coin)
                {
                    Debug.Log("That's birthday");
                    if (message.type == RequestType.Send)
                    {
                        // Set before the reward check, so the balloons play on OnShowComplete even
                        // when the birthday item itself is not listed.
                        isBirthday = true;
                        Debug.Log("Accepted");
                        title = "Happy birthday!";       
                        caption = "Here is a free gift of 300 coins";
                        parameter = message.id;
                        addToList = manager.controller.ShouldReceiveInviteReward(
                            message.senderId);

                        messagesCount++;
                    }
                }


                Debug.Log(message.id + " " + addToList);
                if (addToList)
                {
                    var item = AddItemToList(Instantiate(listItemPrefab));
                    item.title.text = title;
                    item.caption.text = caption;
                    item.parameter = parameter;
                    item.image.sprite = FacebookController.GetFriendImage(message.senderId);

                    if (AlterateGridItems)
                    {
                        AlterateGridItem(index, item);
                    }

                    index++;
                }
            }
        }

        // With two or more messages the "accept all" label is shown; otherwise the single "accept"
        // label is shown.
        acceptAllText.enabled = messagesCount > 1;
        acceptText.enabled = messagesCount <= 1;

        if (messagesCount == 0)
        {
            noMessages.enabled = true;
        }
        else
        {
            noMessages.enabled = false;
        }

        // Existing children override the count, covering the case where null messages left earlier
        // items in place.
        if (list.transform.childCount > 0)
        {
            noMessages.enabled = false;
        }

        // Hidden by full transparency until ShowBalloons fades the balloons in.
        balloons.color = new Color(0f, 0f, 0f, 0f);
    }

    public void AlterateGridItem(int index, GridItem item)
    {
        // Gives a checkerboard for two columns: indices 0 and 3 keep their background (0+0 and 3+1
        // are even), while 1 and 2 hide it (1+0 and 2+1 are odd).
        var row = (index / 2);
        if ((index + row) % 2 == 1)
        {
            item.GetComponent<Image>().enabled = false;
        }
        else
        {
            item.GetComponent<Image>().enabled = true;
        }
    }

    public override void OnListItemPressed(GridItem item)
    {
        if (item.toggle)
        {
            // A toggle switched on has just been rechecked, so the unchecked count goes down;
            // switched off, it goes up.
            if (item.toggle.isOn) inactiveMessagesCount--;
            else inactiveMessagesCount++;
            // The "accept all" label is shown only while no item is unchecked.
            acceptAllText.enabled = inactiveMessagesCount == 0;
            acceptText.enabled = !(inactiveMessagesCount == 0);
        }
    }

    public override void OnConfirmButtonPressed()
    {
        RemoveCheckedItems();
    }



    protected override void RemoveItem(GameObject item)
    {
        GridItem theItem = item.GetComponent<GridItem>();
        // The item's parameter is the message id, so the message is deleted from
        // FacebookController before the grid item is removed.
        FacebookController.DeleteMessage(theItem.parameter);
        base.RemoveItem(item);
    }

    protected void RemoveCheckedItems()
    {
        GridItem[] items = list.gameObject.GetComponentsInChildren<GridItem>();

        // Starts at the total item count and loses one per removed item, leaving the number of
        // unaccepted messages.
        int left = items.Length;
        // All checked messages are accepted before any is removed, because RemoveItem deletes the
        // message that AcceptMessage looks up by id.
        foreach (GridItem item in items)
        {
            if (item.toggle.isOn)
            {
                AcceptMessage(item.parameter);
            }
        }

        foreach (GridItem item in items)
        {
            if (item.toggle.isOn)
            {
                RemoveItem(item.gameObject);
                left--;
            }
        }

        // Reports the messages still pending to the map; with none left, the pop-up closes itself.
        FindObjectOfType<MapLogic>().ShowMessagesCount(left);
        if (left <= 0)
        {
            OnCloseButtonPressed();
        }

        UpdateListSize(left);
        Invoke("UpdateItemsView", 0.01f);
    }

    void Update ()
    {
        // Catches any transform change to the grid, for example items being removed, and re-sizes
        // the cells once.
        if (list.transform.hasChanged)
        {
            UpdateItemsView();
            list.transform.hasChanged = false;
        }
    }

    protected void UpdateItemsView()
    {
        
        // A single item spans the full width in one column; zero or several items use half-width
        // cells in two columns.
        if (list.transform.childCount == 1)
        {
            list.cellSize = new Vector2((list.transform as RectTransform).rect.width, list.cellSize.y);
            list.constraintCount = 1;
        }
        else
        {
            list.cellSize = new Vector2((list.transform as RectTransform).rect.width / 2f, list.cellSize.y);
            list.constraintCount = 2;
        }
    }

    protected override void OnShowComplete()
    {
        base.OnShowComplete();
        (list.transform as RectTransform).anchoredPosition = new Vector2((list.transform as RectTransform).anchoredPosition.x, 0f);
        if (isBirthday)
        {
            // Cleared first so the balloons play only once per birthday load.
            isBirthday = false;
            ShowBalloons();
        }       
    }

    /// <summary>
    /// The birthday balloons fade in from transparent and rise from the bottom anchor to the top
    /// one.
    /// </summary>
    protected void ShowBalloons()
    {
        balloons.rectTransform.position = balloonsBot.position;
        balloons.DOColor(Color.white, 0.5f);
        balloons.rectTransform.DOMove(balloonsTop.position, 3f).SetEase(Ease.OutSine);
    }

    protected void ClearMessages()
    {
        GridItem[] items = list.gameObject.GetComponentsInChildren<GridItem>();

        foreach (GridItem item in items)
        {            
            base.RemoveItem(item.gameObject);
        }
    }

    public static void AcceptMessage(string messageId)
    {
        var message = FacebookController.GetMessage(messageId);
        Debug.Log(message);

        // An unknown id does nothing.
        if (message != null)
        {
            if (message.item == RequestItem.Invite)
            {
                // Only accepted invites give a reward; invite requests fall into this branch and
                // are ignored.
                if (message.type == RequestType.Send)
                {
                    Debug.Log("Trying to get invitation reward");
                    FindObjectOfType<GameController>().
                        ReceiveInviteReward(message.senderId);
                }
            }
            else
            {
                // For any item other than an invite, a request is answered by sending the same
                // item and amount back to the sender.
                if (message.type == RequestType.Seek)
                {
                    Debug.Log("Asking");
                    FacebookController.SendObjects(message.senderId, message.item, message.amount);
                }
                else
                {
                    switch (message.item)
                    {
                        case RequestItem.None:
                            break;
                        case RequestItem.Life:
                            LivesCounter.Instance.AddLivesPending(message.amount);
                            break;
                        case RequestItem.Coin:
                        // Only the message whose id matches birthdayMessageID notifies the game
                        // controller, but every coin gift adds its amount.
                        if (message.id == FacebookController.birthdayMessageID) {
							FindObjectOfType<GameController>().OnBirthdayRewardAccepted();
						}
							StoreController.GiveCoinsPending(message.amount, false);
                            break;
                        case RequestItem.Hint:
                            break;
                        default:
                            // Any item value outside the listed cases throws here.
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
        }
    }
}
