/*
 * Lets the local player draw strokes on a whiteboard with the mouse and shares them with other
 * clients. Entering the trigger subscribes EnableDraw to the interaction event, and EnableDraw
 * swaps cameras, player controls and the canvas. While drawing, Update samples the click at a
 * fixed interval. It starts a LineRenderer when a ray hits the board, appends points while the
 * click is held, and on release simplifies and smooths the line. It then sends the line to peers
 * and to a web RPC. Strokes from peers or stored history are rebuilt from "(x, y, z)" strings as
 * children of meshTransform.
 */
using MetaversePack.Runtime;
using Photon.Pun;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.InputSystem;
using NormelorUtility;

public class Painting : MonoBehaviour
{
    public bool enableDrawing { get; private set; }


    [SerializeField]
    private Sprite interactionSprite;
    private GameObject canvas;

    [SerializeField] private Camera w_camera;
    [SerializeField] private float updateInterval = 0.04f;
    public GameObject brush; //the drawing brush (real brush)
    /// <summary>
    /// Static, so it is shared by every board. WhiteboardColorSelector writes it, and each new
    /// local stroke takes it in CreateBrush.
    /// </summary>
    public static Gradient brushColor;

    public LayerMask drawLayer;

    protected LineRenderer currentLineRenderer;
    private Vector3 lastPos;
    public Player_ZallaTra player;

    [SerializeField] private Transform meshTransform;
    [SerializeField][Tooltip("Solo per PC")] private CanvasGroup hintButtonCG;

    /// <summary>
    /// Set by CreateBrush so that the first AddAPoint overwrites index 1 instead of growing the
    /// line.
    /// </summary>
    bool firstPoint = false;
    float lastTimeUpdate;
    Camera m_camera;

    /// <summary>
    /// Replaced right after each UpdateBrushes call, so every call carries only the stroke just
    /// finished.
    /// </summary>
    List<Dictionary<string, object>> paintLocalHistory = new();

    protected virtual void Start()
    {


        m_camera = Camera.main;
        enableDrawing = false;

        w_camera.enabled = false;

        player = m_camera.transform.root.gameObject.GetComponent<Player_ZallaTra>();


        canvas = transform.GetComponentInChildren<Canvas>().gameObject;

        // Asks for the strokes stored for this scene. No callbacks are passed here.
        ConnectionStabilizer.Instance.WebRpcCall
        (
            "GetBrushesFromSede",
            new Dictionary<string, object>
            {
                {"sede", ConnectionStabilizer.activeSceneName }
            },
            true, null, null
        );
        // The hint is PC only, so other builds leave it unassigned.
        if (hintButtonCG)
        {
            ButtonHintManager.instance.SubscribeToEvent(hintButtonCG.gameObject);
            Utility.FadeCanvasGroup(hintButtonCG, 0f, 0.1f, this);
        }
    }

    private void OnEnable()
    {
        InGameMenu_ZallaTra.OnWhiteboardExit += ExitDraw;
    }

    private void OnDisable()
    {
        InGameMenu_ZallaTra.OnWhiteboardExit -= ExitDraw;
    }

    private void OnDestroy()
    {
        // Destroyed with the local player inside the trigger, so OnTriggerExit never runs.
        InteractionManager.ActivateInteraction -= EnableDraw;
    }
    private void OnTriggerEnter(Collider other)
    {

        // Reacts only to the local player's own collider, so remote avatars don't show the hint or
        // toggle drawing. Colliders without a PhotonView are ignored.
        if (other.GetComponent<PhotonView>()?.IsMine == true)
        {
            if (hintButtonCG)
            {
                Utility.FadeCanvasGroup(hintButtonCG, 1f, 0.2f, this);
            }
            // Keeps the interaction key bound to this board only while the local player is inside
            // its trigger.
            InteractionManager.ActivateInteraction += EnableDraw;
        }
    }
    private void OnTriggerExit(Collider other)
    {
        if (other.GetComponent<PhotonView>()?.IsMine == true)
        {
            if (hintButtonCG)
            {
                Utility.FadeCanvasGroup(hintButtonCG, 0f, 0.2f, this);
            }
            InteractionManager.ActivateInteraction -= EnableDraw;
        }
    }

    protected virtual void Update()
    {
        if (enableDrawing && !InGameMenu.isMenuOpen)
        {
            Drawing();
        }
    }

    protected virtual void Drawing()
    {
        // Everything below, including the child cap, runs at most once per updateInterval. The
        // default of 0.04 s gives about 25 samples a second.
        if (!TimerTick()) { return; }


        // The click counts as held when its value is within 0.2 of 1. The first held tick with no
        // line creates one, and later held ticks add points.
        if (System.Math.Abs(Player.localPlayerInstance.inputActions.UI.Click.ReadValue<float>() - 1) < 0.2f && !currentLineRenderer)
        {
            CreateBrush();
        }
        else if (System.Math.Abs(Player.localPlayerInstance.inputActions.UI.Click.ReadValue<float>() - 1) < 0.2f)
        {
            PointToMousePos();
        }
        else if (currentLineRenderer)
        {
            //Simplifying line renderer
            currentLineRenderer.Simplify(0.002f);
            //Transfering LineRenderer to a script Vector3 list
            Vector3[] input = new Vector3[currentLineRenderer.positionCount];
            // The release path runs only when a line exists. The line is simplified with tolerance
            // 0.002, copied out, smoothed with segment size 0.06 and written back.
            for (int i = 0; i < currentLineRenderer.positionCount; i++)
                input[i] = currentLineRenderer.GetPosition(i);
            //Smoothing script Vector3 list
            Vector3[] output = LineSmoother.SmoothLine(input, 0.06f);

            string[] v3AsString = new string[output.Length];
            //Transfering back script Vector3 list to a LineRenderer brush
            currentLineRenderer.positionCount = output.Length;
            for (int i = 0; i < output.Length; i++)
            {
                currentLineRenderer.SetPosition(i, output[i]);
                // Each point becomes a "(x, y, z)" string with seven decimals. StringToVector3 and
                // LoadLocalHistory parse this same shape.
                v3AsString[i] = output[i].ToString("F7");
            }

            // Colour comes from the first colour key and width from startWidth. The same values go
            // to peers and into the history entry.
            NetworkCommunication_ZallaTra.SendBrush(
                v3AsString, ColorUtility.ToHtmlStringRGB(currentLineRenderer.colorGradient.colorKeys[0].color), currentLineRenderer.startWidth);

            paintLocalHistory.Add(new Dictionary<string, object>
            {
                {"brushColor", ColorUtility.ToHtmlStringRGB(currentLineRenderer.colorGradient.colorKeys[0].color) },
                {"brushSize", currentLineRenderer.startWidth },
                {"linePositions", string.Join(",", v3AsString) }
            });
            // Sends the stroke tagged with the active scene name, the same key used by
            // GetBrushesFromSede and ClearBrushes.
            ConnectionStabilizer.Instance.WebRpcCall
            (
                "UpdateBrushes",
                new Dictionary<string, object>
                {
                    { "data", paintLocalHistory.ToArray() },
                    {"sede", ConnectionStabilizer.activeSceneName }
                },
                true, null, null
            );
            paintLocalHistory = new();
            // Clearing the reference makes the next held click start a new stroke.
            currentLineRenderer = null;
        }
        // Destroys the oldest stroke once there are more than 500, one per tick.
        if (meshTransform.childCount > 500)
        {
            Destroy(meshTransform.GetChild(0).gameObject);
        }
    }


    /// <summary>
    /// Returns true and restarts the interval only when updateInterval has passed since the last
    /// true result.
    /// </summary>
    bool TimerTick()
    {
        if (Time.time - lastTimeUpdate < updateInterval)
        {
            return false;
        }
        else
        {
            lastTimeUpdate = Time.time;
            return true;
        }

    }
    void CreateBrush()
    {

        RaycastHit hit;
        // Casts from the whiteboard camera through the mouse, limited to drawLayer. The hit must
        // also be on the "Drawboard" layer.
        if (Physics.Raycast(w_camera.ScreenPointToRay(Mouse.current.position.ReadValue()), out hit, Mathf.Infinity, drawLayer))
        {
            if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Drawboard"))
            {
                GameObject brushObject = Instantiate(brush, meshTransform);
                currentLineRenderer = brushObject.GetComponent<LineRenderer>();
                currentLineRenderer.colorGradient = brushColor;
                Vector2 touchPos = hit.point;
                // Both starting positions lie at the hit point. Because firstPoint is set, the
                // next AddAPoint reuses index 1 instead of adding a third position.
                currentLineRenderer.SetPosition(0, new Vector3(touchPos.x, touchPos.y, hit.point.z));
                currentLineRenderer.SetPosition(1, new Vector3(touchPos.x, touchPos.y, hit.point.z + 0.001f));
                firstPoint = true;

            }
        }
    }

    void AddAPoint(Vector3 pointPos)
    {

        // Stored points are pushed 0.01 against meshTransform.forward, so the duplicate check
        // compares against the offset point.
        if (currentLineRenderer.GetPosition(currentLineRenderer.positionCount - 1) == pointPos + meshTransform.forward * -0.01f) { return; }
        if (firstPoint)
        {
            firstPoint = false;
        }
        else
        {
            currentLineRenderer.positionCount++;
        }
        int lastIndex = currentLineRenderer.positionCount - 1;
        currentLineRenderer.SetPosition(lastIndex, pointPos + meshTransform.forward * -0.01f);
    }

    void PointToMousePos()
    {
        RaycastHit hit;
        if (Physics.Raycast(w_camera.ScreenPointToRay(Mouse.current.position.ReadValue()), out hit, Mathf.Infinity, drawLayer))
        {
            // Comparing with lastPos skips ticks where the ray hits the same spot as before.
            if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Drawboard") && lastPos != hit.point)
            {
                // While the line still holds only its two starting points almost on top of each
                // other, the second one jumps to the hit point without the forward offset.
                if (currentLineRenderer.positionCount == 2 && Vector3.Distance(currentLineRenderer.GetPosition(0), currentLineRenderer.GetPosition(1)) < 0.001f)
                {
                    currentLineRenderer.SetPosition(1, hit.point);
                }
                else
                {
                    AddAPoint(hit.point);
                }
                lastPos = hit.point;
            }
        }
    }
    #region Enable & Disable Function
    /// <summary>
    /// Toggles draw mode. Entering unsubscribes from the interaction event, so leaving while
    /// drawing goes through OnWhiteboardExit and ExitDraw. Leaving subscribes again because the
    /// player is still in the trigger.
    /// </summary>
    public virtual void EnableDraw()
    {

        if (enableDrawing)
        {
            w_camera.enabled = false;
            m_camera.enabled = true;
            enableDrawing = false;
            InteractionManager.interactionActive = false;

            player.ToggleControls(true);
            canvas.SetActive(true);
            InteractionManager.ActivateInteraction += EnableDraw;
        }
        else
        {
            m_camera.enabled = false;
            w_camera.enabled = true;
            enableDrawing = true;

            player.ToggleControls(false);
            InteractionManager.interactionActive = true;
            canvas.SetActive(false);
            InteractionManager.ActivateInteraction -= EnableDraw;

            InGameMenu_ZallaTra.OnWhiteboardEnter?.Invoke();
        }
    }

    /// <summary>
    /// Leaves draw mode when the menu closes the whiteboard; boards not in draw mode stay as they are.
    /// </summary>
    private void ExitDraw()
    {
        if (enableDrawing)
        {
            EnableDraw();
        }
    }


    #endregion

    #region RPC CALLS
    /// <summary>
    /// Builds a stroke from "(x, y, z)" strings. The hex arrives without "#", so it is added here.
    /// If parsing fails, the prefab's own gradient stays.
    /// </summary>
    internal void CreateBrushFromRemote(string[] brushPositions, string colorHEX, float brushSize)
    {
        LineRenderer remoteLr = Instantiate(brush, meshTransform).GetComponent<LineRenderer>();
        remoteLr.startWidth = brushSize;

        Color _brushColor;
        if (ColorUtility.TryParseHtmlString("#" + colorHEX, out _brushColor))
        {
            Gradient remoteGradientBr = new Gradient();
            remoteGradientBr.SetKeys(new GradientColorKey[]
            {
                new GradientColorKey(_brushColor, 0f),
                new GradientColorKey(_brushColor, 1f)
            },
            new GradientAlphaKey[]
            {
                    new GradientAlphaKey(1f, 0f),
                    new GradientAlphaKey(1f, 1f)
            });

            remoteLr.colorGradient = remoteGradientBr;
        }

        remoteLr.positionCount = brushPositions.Length;
        for (int i = 0; i < brushPositions.Length; i++)
        {
            remoteLr.SetPosition(i, StringToVector3(brushPositions[i]));
        }
    }
    /// <summary>
    /// Removes every local stroke and asks the server to clear the strokes stored for this scene.
    /// </summary>
    internal void ClearAll()
    {
        foreach (Transform child in meshTransform)
        {
            Destroy(child.gameObject);
        }
        ConnectionStabilizer.Instance.WebRpcCall("ClearBrushes", new Dictionary<string, object> { { "sede", ConnectionStabilizer.activeSceneName } }, true, null, null);
    }
    #endregion

    #region LoadLocalHistory
    /// <summary>
    /// linePositions is the comma-joined output of Drawing, so separators clash with the commas
    /// inside each vector. Splitting on ")" fixes this. For example, "(1, 2, 3),(4, 5, 6)" gives
    /// "(1, 2, 3", ",(4, 5, 6" and "". The leading comma is removed, ")" is restored and the empty
    /// tail is skipped.
    /// </summary>
    internal void LoadLocalHistory(string jsonText)
    {
        PaintLocalHistory histories = JsonUtility.FromJson<PaintLocalHistory>(jsonText);
        foreach (PaintLocalHistoryIndividual paintHistory in histories.history)
        {
            List<string> finalPos = new();
            foreach (string individualPos in paintHistory.linePositions.Split(")"))
            {
                if (individualPos.Length > 1)
                {
                    string cleanPos = individualPos;
                    if (individualPos.StartsWith(",")) { cleanPos = individualPos.Remove(0, 1); }
                    cleanPos += ")";
                    finalPos.Add(cleanPos);
                }
            }
            CreateBrushFromRemote(finalPos.ToArray(), paintHistory.brushColor, paintHistory.brushSize);
        }
    }
    #endregion

    #region Conversion Functions

    /// <summary>
    /// Strips the parentheses and splits on commas. float.Parse accepts the leading spaces, and
    /// fewer than three parts makes the indexing throw.
    /// </summary>
    Vector3 StringToVector3(string sVector)
    {
        if (sVector.StartsWith("(") && sVector.EndsWith(")"))
        {
            sVector = sVector.Substring(1, sVector.Length - 2);
        }

        string[] sArray = sVector.Split(',');

        return new Vector3(
            float.Parse(sArray[0], CultureInfo.InvariantCulture),
            float.Parse(sArray[1], CultureInfo.InvariantCulture),
            float.Parse(sArray[2], CultureInfo.InvariantCulture));
    }
    #endregion
}

/// <summary>
/// JsonUtility record of one stroke. Its field names match the dictionary keys built in Drawing.
/// </summary>
[System.Serializable]
public class PaintLocalHistoryIndividual
{
    public string brushColor;
    public float brushSize;
    public string linePositions;
    public PaintLocalHistoryIndividual(string _brushColor, float _brushSize, string _linePositions)
    {
        brushColor = _brushColor;
        brushSize = _brushSize;
        linePositions = _linePositions;
    }
}
/// <summary>
/// Wrapper because JsonUtility cannot read a top-level array. It expects an object with a "history"
/// array.
/// </summary>
[System.Serializable]
public class PaintLocalHistory
{
    public PaintLocalHistoryIndividual[] history;
}
