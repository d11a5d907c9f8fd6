using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One of the level's answer buttons. It joins GameplayManager.answerButtons when it wakes (in
/// the order of index) and leaves when it goes; a press answers with its place in that array.
/// </summary>
public class AnswerButton : MonoBehaviour
{
    public enum State {Default, Right, Wrong, Disabled}

    public int index;
    public Text caption;
    public Button button;

    public Color defaultColor = Color.white;
    public Color rightColor = Color.green;
    public Color wrongColor = Color.red;
    public Color disabledColor = Color.gray;

    private State _state;

    /// <summary>
    /// Only a button in the Default state can be pressed.
    /// </summary>
    public State state
    {
        get { return _state; }
        set
        {
            _state = value;

            button.interactable = _state == State.Default;
            if (button.targetGraphic != null)
                button.targetGraphic.color = ColorFor(_state);
        }
    }

    protected Color ColorFor(State value)
    {
        switch (value)
        {
            case State.Right: return rightColor;
            case State.Wrong: return wrongColor;
            case State.Disabled: return disabledColor;
            default: return defaultColor;
        }
    }

    private void Awake()
    {
        if (button == null)
            button = GetComponent<Button>();
        button.onClick.AddListener(OnPressed);

        var manager = GameplayManager.instance;
        if (manager != null)
        {
            var others = (manager.answerButtons ?? new AnswerButton[0]).Where(b => b != null && !ReferenceEquals(b, this));
            manager.answerButtons = others.Concat(new[] { this }).OrderBy(b => b.index).ToArray();
        }
    }

    private void OnDestroy()
    {
        var manager = GameplayManager.instance;
        if (manager != null && manager.answerButtons != null)
            manager.answerButtons = manager.answerButtons.Where(b => b != null && !ReferenceEquals(b, this)).ToArray();
    }

    protected void OnPressed()
    {
        var manager = GameplayManager.instance;
        int number = Array.IndexOf(manager.answerButtons, this);
        if (number >= 0)
            manager.OnAnswerButtonPressed(number);
    }
}
