/*
 * Builds the brush palette: one button per WhiteboardColor, then an erase button, and sets the
 * static Painting.brushColor to the default colour. A colour click reads the Image colour of the
 * currently selected UI object, turns it into a solid gradient and moves the selector marker
 * there. Erase only opens a warning, and ClearAll sends the clear over the network.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class WhiteboardColorSelector : MonoBehaviour
{
    [SerializeField] private WhiteboardColor[] whiteboardColors;

    [SerializeField] private GameObject colorButton;
    [SerializeField] private GameObject eraseButton;

    [SerializeField] private GameObject warningSquare;

    public RectTransform colorSelectorPos;

    public GameObject defaultColor { get; private set; }


    private void Awake()
    {
        warningSquare.SetActive(false);
    }

    void Start()
    {
        GameObject _defaultColor = null;

        //Colori
        foreach (WhiteboardColor c in whiteboardColors)
        {
            GameObject bttn = Instantiate(colorButton,transform);
            Image img = bttn.GetComponent<Image>();
            img.color = c.brushColor;
            bttn.GetComponent<Button>().onClick.AddListener(ColorSelect);
            
            // The first colour is the brush until one marked default comes.
            if (c.defaultColor || c == whiteboardColors[0])
            {
                Gradient gradientBr = new()
                {
                    colorKeys = new GradientColorKey[]
                    {
                        new(c.brushColor, 0f),
                        new(c.brushColor, 1f)
                    },
                    alphaKeys = new GradientAlphaKey[]
                    {
                        new(1f, 0f),
                        new(1f, 1f)
                    }
                };
                Painting.brushColor = gradientBr;
                _defaultColor = bttn;

            }
        }

        //Canc
        GameObject eraseBttn = Instantiate(eraseButton, transform);
        eraseBttn.GetComponent<Button>().onClick.AddListener(OpenClearAllWarning);

        //Settaggio
        if (_defaultColor) { defaultColor = _defaultColor; }
        else { defaultColor = transform.GetChild(0).gameObject; }
    }

    public void ColorSelect()
    {
        Debug.LogWarning(EventSystem.current.currentSelectedGameObject.gameObject.name);
        // Works because each colour button's Image was tinted with its colour in Start.
        Image img = EventSystem.current.currentSelectedGameObject.GetComponent<Image>();



        Gradient gradientBr = new()
        {
            colorKeys = new GradientColorKey[]
            {
                new (img.color, 0f),
                new (img.color, 1f)
            },
            alphaKeys = new GradientAlphaKey[]
            {
                new(1f, 0f),
                new(1f, 1f)
            }
        };

        Painting.brushColor = gradientBr;
        // Moves the selection marker onto the clicked button.
        colorSelectorPos.transform.position = img.transform.position;
    }

    public void OpenClearAllWarning()
    {
        warningSquare.SetActive(true);
    }
    public void CloseClearAllWarning()
    {
        warningSquare.SetActive(false);
    }
    public void ClearAll()
    {
        NetworkCommunication_ZallaTra.SendWhiteboardClear();
    }
}
