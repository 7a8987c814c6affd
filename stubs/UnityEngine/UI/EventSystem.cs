// Stand-in for Unity UI's event system: the current EventSystem, the selected object and the select / deselect messages.
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        GameObject m_CurrentSelected;

        public GameObject currentSelectedGameObject => m_CurrentSelected;

        void OnEnable()
        {
            // Unlike Unity, which keeps the first enabled event system current, the newest enabled
            // one becomes current here, and disabling it leaves none rather than the next.
            current = this;
        }

        void OnDisable()
        {
            if (current == this)
                current = null;
        }

        // As Unity: the old object's enabled components get OnDeselect, the new one's OnSelect.
        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == m_CurrentSelected)
                return;
            var data = new BaseEventData(this);
            if (m_CurrentSelected != null)
                foreach (var h in m_CurrentSelected.GetComponents<IDeselectHandler>())
                    if (ShouldSend(h))
                        h.OnDeselect(data);
            m_CurrentSelected = selected;
            if (selected != null)
                foreach (var h in selected.GetComponents<ISelectHandler>())
                    if (ShouldSend(h))
                        h.OnSelect(data);
        }

        static bool ShouldSend(object handler)
        {
            return !(handler is Behaviour b) || b.isActiveAndEnabled;
        }
    }
}
