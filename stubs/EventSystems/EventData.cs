// Stand-in for Unity UI's event data and the pointer handler interfaces the product implements.
namespace UnityEngine.EventSystems
{
    /// <summary>Data of a UI event.</summary>
    public class BaseEventData
    {
    }

    /// <summary>Data of a pointer event.</summary>
    public class PointerEventData : BaseEventData
    {
    }

    /// <summary>Marker of every event handler interface.</summary>
    public interface IEventSystemHandler
    {
    }

    /// <summary>Receives pointer-enter events.</summary>
    public interface IPointerEnterHandler : IEventSystemHandler
    {
        /// <summary>The pointer entered the object.</summary>
        void OnPointerEnter(PointerEventData eventData);
    }

    /// <summary>Receives click events.</summary>
    public interface IPointerClickHandler : IEventSystemHandler
    {
        /// <summary>The object was clicked.</summary>
        void OnPointerClick(PointerEventData eventData);
    }

    /// <summary>Receives pointer-down events.</summary>
    public interface IPointerDownHandler : IEventSystemHandler
    {
        /// <summary>A pointer was pressed on the object.</summary>
        void OnPointerDown(PointerEventData eventData);
    }

    /// <summary>Receives pointer-up events.</summary>
    public interface IPointerUpHandler : IEventSystemHandler
    {
        /// <summary>A pointer pressed on the object was released.</summary>
        void OnPointerUp(PointerEventData eventData);
    }

    /// <summary>Receives pointer-move events.</summary>
    public interface IPointerMoveHandler : IEventSystemHandler
    {
        /// <summary>The pointer moved over the object.</summary>
        void OnPointerMove(PointerEventData eventData);
    }
}
