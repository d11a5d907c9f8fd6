/*
 * Sets up a grid cell's image and child label once, then hides both until SetActiveCell turns them
 * on. Cells whose name parses as an integer get a translucent image labelled with that name; other
 * cells get an invisible image and no text. SetDoneSprite switches between the done sprite and the
 * starting sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class Cell : MonoBehaviour {

    public Vector3 Offset = Vector3.zero;
    public  CarLogic.CarDirection carDirection;
    public Cell nextCell;
    public bool skip;
    public Sprite done;

    private Image image;
    private Sprite open;
    private Text textComp;
    private int labelFontSize = 30;
    void Start()
    {
        textComp = GetComponentInChildren<Text>();
        textComp.rectTransform.sizeDelta = new Vector2(34f, 34f);
        textComp.resizeTextForBestFit = false;
        textComp.alignment = TextAnchor.MiddleCenter;
        textComp.fontSize = labelFontSize;
        textComp.resizeTextMaxSize = labelFontSize;
        textComp.transform.localPosition = new Vector2(textComp.transform.localPosition.x, 6.7f);

        image = GetComponent<Image>();
        // Saved here so that SetDoneSprite(false) can put it back. SetDoneSprite therefore needs
        // Start to have run first.
        open = image.sprite;
        if (int.TryParse(transform.name, out _))
        {
            image.color = new Color(1, 1, 1, 0.7f);
            textComp.text = transform.name;
        }
        else
        {
            image.color = new Vector4(0, 0, 0, 0);
            textComp.text = string.Empty;
        }
        // Both stay hidden until SetActiveCell(true) is called.
        textComp.enabled = image.enabled = false;
    }

    public void SetDoneSprite(bool isDone = true)
    {
        image.sprite = isDone ? done : open;
    }

    public void SetActiveCell(bool active)
    {
        image.enabled = textComp.enabled = active;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.H))
        {
            Debug.Log(transform.position);
        }
    }
}
