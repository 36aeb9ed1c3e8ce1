using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Script che gestisce le azioni di selezione, personalizzazione e cancellazione dell'avatar
/// </summary>
public class AvatarActionSelection : MonoBehaviour
{
    [SerializeField] private RawImage avatarImage;
    [SerializeField] private GameObject deletePanel;
    [SerializeField] private Button selectButton;
    [SerializeField] private Button customizeButton;
    [SerializeField] private Button deleteButton;
    [SerializeField] private Button cancelButton;

    private string avatarId;
    private GameObject cellIcon;

    /// <summary>
    /// Inizializza il panel per la selezione delle azioni associate all'avatar
    /// </summary>
    /// <param name="id">id avatar</param>
    /// <param name="onCustomize">azione di personalizzazione</param>
    /// <param name="onSelect">azione di selezione</param>
    /// <param name="image">texture da mostrare al centro</param>
    /// <param name="cell">primo pulsante</param>
    public void Init(string id, System.Action onCustomize, System.Action onSelect, Texture image, GameObject cell)
    {
        avatarImage.texture = image;
        avatarId = id;
        // Call Init once per panel, because each call adds another listener to every button.
        selectButton.onClick.AddListener(() =>
        {
            onSelect();
        });
        customizeButton.onClick.AddListener(() =>
        {
            onCustomize();
        });
        deleteButton.onClick.AddListener(OnDelete);
        cancelButton.onClick.AddListener(() =>
        {
            // Cancel closes the whole panel by destroying its parent.
            Destroy(transform.parent.gameObject);
        });
        // Kept so the list cell can be removed once deletion is confirmed.
        cellIcon = cell;
    }

    public void SetImage(Texture image)
    {
        avatarImage.texture = image;
    }

    /// <summary>
    /// Mostra la schermata di cancellazione avatar
    /// </summary>
    private void OnDelete()
    {
        var deletePanelGO = Instantiate(deletePanel, transform);
        var uiDeletePanel = deletePanelGO.GetComponentInChildren<ReadyPlayerMe.Samples.AvatarCreatorWizard.UIDeleteAvatarElement>();
        uiDeletePanel.SetAvatarId(avatarId);
        // Cancel and error close only the confirmation and leave the avatar panel open.
        uiDeletePanel.onCancel.AddListener((arg) =>
        {
            Destroy(uiDeletePanel.transform.parent.gameObject);
        });
        uiDeletePanel.onConfirm.AddListener((arg) =>
        {
            // On confirmed deletion, the confirmation, this panel and the avatar's cell are all
            // removed.
            Destroy(uiDeletePanel.transform.parent.gameObject);
            Destroy(transform.parent.gameObject);
            Destroy(cellIcon);
        });
        uiDeletePanel.onError.AddListener((arg) =>
        {
            Destroy(uiDeletePanel.transform.parent.gameObject);
        });
    }
}
