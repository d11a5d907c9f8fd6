/*
 * Shows how many characters remain in an input field, computed as its character limit minus the
 * current text length and updated on every change; with a limit of 100 and 37 typed, it shows 63.
 */
using UnityEngine;
using UnityEngine.UI;

public class SymbolsCounter : MonoBehaviour
{
    public InputField Input;
    public Text CounterText;
    private int _maxCharacters;
    private int _currentCount;

    void Start()
    {
        _maxCharacters = Input.characterLimit;
        _currentCount = Input.text.Length;
        Input.onValueChanged.AddListener(OnValueChange);
        DispalyCount();
    }

    private void OnValueChange(string val)
    {
        _currentCount = val.Length;
        DispalyCount();
    }

    public void DispalyCount()
    {
        CounterText.text = (_maxCharacters - _currentCount).ToString();
    }
}
