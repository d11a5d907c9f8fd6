/*
 * Inbox popup for friend requests and gifts. Until FacebookController reports friends loaded it
 * shows only the connect button; after that LateUpdate reloads once, and LoadMessages rebuilds the
 * rows from FacebookController.GetMessages for life requests, life gifts, and invite and birthday
 * rewards the controller still allows. Confirm accepts every checked row, which sends or grants
 * its item, then deletes the message and its row and updates the map's message count. A birthday
 * row plays a balloon animation when the show completes.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Localization;

public partial class MessagesPopup : ListPopup
{
    public Text acceptText;
    public Text acceptAllText;
    public Text connect;
    public GameObject button;
    public GameObject buttonFB;

    /// <summary>
    /// Rows toggled off since Show, which resets it to 0; it picks between the accept and
    /// accept-all labels.
    /// </summary>
    protected int inactiveMessagesCount = 0;
    protected int img = 0;
    public Sprite[] avatars;

    public Text noMessages;
    public Image balloons;
    public RectTransform balloonsTop;
    public RectTransform balloonsBot;
    public bool AlterateItems;
    /// <summary>
    /// Set once friends load, so LateUpdate reloads the list a single time.
    /// </summary>
    private bool conected = false;
    protected bool isBirthday;
    /// <summary>
    /// Show clears it, and plays the notification sound only when it was already false.
    /// </summary>
    public static bool OpenedByPlayer;

    public override void Show(bool showBlackout)
    {
        inactiveMessagesCount = 0;

        if (OpenedByPlayer)
        {
            OpenedByPlayer = false;
        }
        else
        {
            SoundManager.PlaySound(SoundClip.Notification);
        }

        LoadMessages(showBlackout);
    }

    private void LateUpdate()
    {
        // Checked every frame while the popup is active: the first frame after friends load
        // rebuilds the list with the blackout and swaps in the accept button.
        if (FacebookController.areFriendsLoaded && !conected)
        {
            conected = true;
            LoadMessages(true);
            button.SetActive(true);
            buttonFB.SetActive(false);
        }
    }

    private void LoadMessages(bool showBackout)
    {
        // Before friends load no rows are built and the empty-state text stays hidden.
        if (!FacebookController.areFriendsLoaded && !conected)
        {
            base.Show(showBackout);
            button.SetActive(false);
            buttonFB.SetActive(true);
            noMessages.enabled = false;
        }
        else
        {
            noMessages.enabled = true;
            button.SetActive(true);
            buttonFB.SetActive(false);

            base.Show(showBackout);

            // A null message list leaves the old rows in place; otherwise every row is destroyed
            // before rebuilding.
            List<FacebookMessage> messages = FacebookController.GetMessages();

            int itemsCount = 0;

            if (messages != null)
            {
                ClearMessages();

                // Counts only the rows actually added, to drive alternate shading.
                int index = 0;
                foreach (var msg in messages)
                {
                    string titleText = string.Empty;
                    string descriptionText = string.Empty;
                    string parameter = string.Empty;
                    bool itemAdded = false;

                    if (msg.item == RequestItem.Life)
                    {
                        if (msg.type == RequestType.Receive)
                        {
                            titleText = LocalizationManager.Instance.GetLocalizedString("help_your_friend");
                            descriptionText = LocalizationManager.Instance.GetLocalizedString("help_your_friend_x").Replace("{x}", msg.sender);
                            parameter = msg.id;
                            itemAdded = true;
                            itemsCount++;
                        }
                        else
                        {
                            titleText = LocalizationManager.Instance.GetLocalizedString("gift_received");
                            descriptionText = LocalizationManager.Instance.GetLocalizedString("gift_life_from_x").Replace("{x}", msg.sender);
                            parameter = msg.id;
                            itemAdded = true;
                            itemsCount++;
                        }
                    }

                    if (msg.item == RequestItem.Invite)
                    {
                        if (msg.type == RequestType.Send)
                        {
                            titleText = LocalizationManager.Instance.GetLocalizedString("coins_received").Replace("{x}", "60");
                            descriptionText = LocalizationManager.Instance.GetLocalizedString("friend_connected_x").Replace("{x}", msg.sender);
                            parameter = msg.id;
                            // Invite rows appear only when ShouldReceiveInviteReward returns true,
                            // but itemsCount grows either way, so the accept labels count them as
                            // well.
                            itemAdded = manager.controller.ShouldReceiveInviteReward(msg.senderId);
                            itemsCount++;
                        }

                        if (msg.type == RequestType.Receive)
                        {
                            Debug.Log("Waiting for me");
                        }
                    }

                    if (msg.item == RequestItem.Coin)
                    {
                        Debug.Log("That's birthday");
                        if (msg.type == RequestType.Send)
                        {
                            titleText = LocalizationManager.Instance.GetLocalizedString("happy_birthday");
                            descriptionText = LocalizationManager.Instance.GetLocalizedString("300_coins_gift");
                            parameter = msg.id;
                            itemAdded = manager.controller.ShouldReceiveInviteReward(msg.senderId);
                            // A shown birthday row triggers the balloon effect on the next show completion.
                            isBirthday = itemAdded;
                            itemsCount++;
                        }
                    }

                    if (itemAdded)
                    {
                        ListItem listItem = AddItemToList(Instantiate(listItemPrefab));
                        listItem.title.text = titleText;
                        listItem.caption.text = descriptionText;
                        listItem.parameter = parameter;
                        listItem.image.sprite = FacebookController.GetFriendImage(msg.senderId);

                        if (AlterateItems)
                        {
                            AlterateItem(index, listItem);
                        }
                        index++;
                    }
                }
            }

            // More than one counted message shows the accept-all label, otherwise the single
            // accept label.
            acceptAllText.enabled = (itemsCount > 1);
            acceptText.enabled = (itemsCount <= 1);

            if (itemsCount == 0)
            {
                noMessages.enabled = true;
            }
            else
            {
                noMessages.enabled = false;
            }

            // Any row left in the list hides the empty-state text, even when itemsCount is 0.
            if (list.transform.childCount > 0)
            {
                noMessages.enabled = false;
            }

            // Balloons start fully transparent until ShowBalloons fades them in.
            balloons.color = new Color(0, 0, 0, 0);
        }
    }

    public void AlterateItem(int index, ListItem item)
    {
        // Even rows hide their background image, so the rows alternate in shading.
        if (index % 2 == 0)
        {
            item.GetComponent<Image>().enabled = false;
        }
        else
        {
            item.GetComponent<Image>().enabled = true;
        }
    }

    public override void OnListItemPressed(ListItem item)
    {
        // Rows without a toggle change no count.
        if (item.toggle)
        {

            // Each toggle change moves the off count: with every row on, accept-all shows; once
            // one row is off, the single accept label shows.
            if (item.toggle.isOn)
            {
                inactiveMessagesCount--;
            }
            else
            {
                inactiveMessagesCount++;
            }

            acceptAllText.enabled = (inactiveMessagesCount == 0);
            acceptText.enabled = !(inactiveMessagesCount == 0);
        }
    }

    #region event handlers

    public override void OnConfirmButtonPressed()
    {
        RemoveCheckedItems();
    }

    public void OnConnectButtonPresed()
    {
        FindObjectOfType<GameController>().OnLoginButtonPressed();
    }

    protected override void RemoveItem(GameObject item)
    {
        ListItem listItem = item.GetComponent<ListItem>();

        // The message is deleted in FacebookController by the row's id before the row is destroyed
        // and the list shrunk.
        FacebookController.DeleteMessage(listItem.parameter);

        base.RemoveItem(item);
    }
    #endregion

    protected void RemoveCheckedItems()
    {
        // Every checked message is accepted in a first pass before any row is removed in a second.
        // itemsCount ends as the rows left: 4 rows with 3 checked leaves 1.
        ListItem[] items = list.gameObject.GetComponentsInChildren<ListItem>();
        int itemsCount = items.Length;

        foreach (ListItem item in items)
        {
            if (item.toggle.isOn)
            {
                AcceptMessage(item.parameter);
            }
        }

        foreach (ListItem item in items)
        {
            if (item.toggle.isOn)
            {
                RemoveItem(item.gameObject);
                itemsCount--;
            }
        }

        FindObjectOfType<MapLogic>().ShowMessagesCount(itemsCount);

        // With no rows left the popup closes itself.
        if (itemsCount <= 0)
        {
            OnCloseButtonPressed();
        }
    }

    protected override void OnShowComplete()
    {
        base.OnShowComplete();

        (list.transform as RectTransform).anchoredPosition = new Vector2((list.transform as RectTransform).anchoredPosition.x, 0f);

        // The flag is cleared before the balloons run, so they play once for each load that added
        // a birthday row.
        if (isBirthday)
        {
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
        // Uses the base RemoveItem, so rows are destroyed and the list shrunk without deleting
        // their messages in FacebookController.
        ListItem[] items = list.gameObject.GetComponentsInChildren<ListItem>();

        foreach (ListItem item in items)
        {
            base.RemoveItem(item.gameObject);
        }
    }

    public static void AcceptMessage(string messageId)
    {
        // Unknown ids do nothing. An Invite of type Send gives the invite reward and one of type
        // Receive does nothing. Other Receive messages send the item back to the sender, and other
        // Send messages grant it: lives and coins are queued as pending, the birthday message also
        // runs OnBirthdayRewardAccepted, None and Hint do nothing, and any other item throws.
        FacebookMessage msg = FacebookController.GetMessage(messageId);

        if (msg != null)
        {
            if (msg.item == RequestItem.Invite)
            {
                if (msg.type == RequestType.Send)
                {
                    FindObjectOfType<GameController>().ReceiveInviteReward(msg.senderId);
                }
            }
            else
            {
                if (msg.type == RequestType.Receive)
                {
                    FacebookController.SendObjects(msg.senderId, msg.item, msg.amount);
                }
                else
                {
                    switch (msg.item)
                    {
                        case RequestItem.None:
                            break;
                        case RequestItem.Life:
                            LivesCounter.Instance.AddLivesPending(msg.amount);
                            break;
                        case RequestItem.Coin:
                            if (msg.id == FacebookController.birthdayMessageID)
                            {
                                FindObjectOfType<GameController>().OnBirthdayRewardAccepted();
                            }
                            StoreController.GiveCoinsPending(msg.amount);
                            break;
                        case RequestItem.Hint:
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
        }
    }
}
