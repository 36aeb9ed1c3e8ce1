using UnityEngine;
using Photon.Pun;
using NormelorUtility;

/// <summary>
/// Script que se encarga de switchear el fondo del proyector con el que se interactua, sesh se asigna a un parent y los hijos son el boton con el mesh del proyector. Lo activa el boton en las respectivas
/// aulas.
/// </summary>
public class ProjectorBGSwitch : MonoBehaviour
{
    private bool buttonInteractable = true;
    /// <summary>
    /// False only for a switch received from another client, so that switch is not sent back; it is
    /// set again after use.
    /// </summary>
    private bool propagate = true;
    [SerializeField] protected MeshRenderer[] projectorMesh;
    /// <summary>
    /// Needs at least one texture: Start applies index 0, and SwitchBackground uses the length as
    /// the modulo.
    /// </summary>
    [SerializeField] protected Texture2D[] backgroundImages;
    [SerializeField, Tooltip("Solo per PC")] private CanvasGroup hintButtonCG;

    private int backgroundImageIndex;
    Animator buttonAnimator;

    protected virtual void Start()
    {
        buttonAnimator = GetComponentInChildren<Animator>();
        foreach (MeshRenderer item in projectorMesh)
        {
            item.material.SetTexture("_BackGround_Texture", backgroundImages[backgroundImageIndex]);
        }

        // The hint is PC only, so other builds leave it unassigned.
        if (hintButtonCG)
        {
            ButtonHintManager.instance.SubscribeToEvent(hintButtonCG.gameObject);
            // Hidden until the local player enters the trigger.
            Utility.FadeCanvasGroup(hintButtonCG, 0, 0.1f, this);
        }
    }

    protected virtual void OnDestroy()
    {
        // Destroyed with the local player inside the trigger, so OnTriggerExit never runs.
        MetaversePack.Runtime.InteractionManager.ActivateInteraction -= ActivateTrigger;
    }

    /// <summary>
    /// Evento cuando el trigger entre en contacto con un gameObject.
    /// </summary>
    /// <param name="other"></param>
    protected virtual void OnTriggerEnter(Collider other)
    {
        // Only the local player's own avatar reacts; colliders without a PhotonView are ignored.
        if (other.GetComponent<PhotonView>()?.IsMine == true)
        {
            if (hintButtonCG)
            {
                Utility.FadeCanvasGroup(hintButtonCG, 1, 0.2f, this);
            }

            MetaversePack.Runtime.InteractionManager.ActivateInteraction += ActivateTrigger;
        }
    }

    protected void OnTriggerExit(Collider other)
    {
        if (other.GetComponent<PhotonView>()?.IsMine == true)
        {
            if (hintButtonCG)
            {
                Utility.FadeCanvasGroup(hintButtonCG, 0, 0.2f, this);
            }
            MetaversePack.Runtime.InteractionManager.ActivateInteraction -= ActivateTrigger;
        }
    }

    /// <summary>
    /// Función que es llamada cuando se entra en contacto con el trigger.
    /// </summary>
    public void ActivateTrigger()
    {
        if (buttonInteractable)
        {
            buttonAnimator.SetTrigger("ButtonPress");
        }
    }
    /// <summary>
    /// En que se cambia de imagen el fondo, los meshes que se encuentran dentro del parent.
    /// </summary>
    protected void SwitchBackground()
    {
        //------------------Cambia la imagen de fondo del proyector del aula-------------------
        backgroundImageIndex = (backgroundImageIndex + 1) % backgroundImages.Length;
        foreach (MeshRenderer item in projectorMesh)
        {
            item.material.SetTexture("_BackGround_Texture", backgroundImages[backgroundImageIndex]);
        }
        //-----------------------------------Envia RPC a los demas clientes para el cambio de fondo-------------------------
        if (propagate)
        {
            // Sends one less than the new index, since the receiver's SwitchBackground advances it
            // by one. Going from 2 to 3 sends 2; wrapping to 0 sends -1, which lands on 0.
            NetworkCommunication_ZallaTra.SendProjectorBackgroundSwitch(backgroundImageIndex - 1);
        }
        else
        {
            propagate = true;
        }
    }

    protected void SetButtonInteractableOn()
    {
        buttonInteractable = true;
    }
    protected void SetButtonInteractableOff()
    {
        buttonInteractable = false;
    }

    public void ExtSwitchBackground(int backgroundNum)
    {
        backgroundImageIndex = backgroundNum;
        propagate = false;
        SwitchBackground();
    }
}
