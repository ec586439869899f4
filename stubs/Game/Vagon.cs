// Stand-in for the game's Vagon (the cart), Container and InventoryGui (global namespace): only the members this
// plug-in calls. A cart is pulled by the one it is attached to and carries a container; taking a cart or opening a
// container is asked of its owner by RPC, and the owner may refuse.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Vagon : MonoBehaviour
{
    public static List<Vagon> m_instances = new();

    public ZNetView m_nview;
    public Container m_container;
    public GameObject m_attachedObject;
    private bool m_requestDenied;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_container = GetComponentInChildren<Container>();
        m_instances.Add(this);
        if (m_nview == null || !m_nview.IsValid())
            return;
        m_nview.Register("RPC_RequestOwn", RPC_RequestOwn);
        m_nview.Register("RPC_RequestDenied", RPC_RequestDenied);
    }

    public void OnDestroy() => m_instances.Remove(this);

    // Use: lets go of the cart, or asks its owner for it and takes hold of it when given.
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold || character == null || m_nview == null || !m_nview.IsValid())
            return false;
        if (IsAttached(character))
        {
            Detach();
            return true;
        }
        m_requestDenied = false;
        m_nview.InvokeRPC("RPC_RequestOwn");
        if (!m_requestDenied && m_nview.IsOwner() && m_attachedObject == null)
            m_attachedObject = character.gameObject;
        return true;
    }

    public bool IsAttached(Character character) =>
        character != null && m_attachedObject != null && m_attachedObject == character.gameObject;

    public void Detach() => m_attachedObject = null;

    // The owner hands the cart to whoever asks, unless someone else is pulling it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_RequestOwn(long sender)
    {
        if (!m_nview.IsOwner())
            return;
        if (m_attachedObject != null)
        {
            m_nview.InvokeRPC(sender, "RPC_RequestDenied");
            return;
        }
        m_nview.GetZDO().SetOwner(sender);
    }

    public void RPC_RequestDenied(long sender)
    {
        m_requestDenied = true;
        if (Player.m_localPlayer != null)
            Player.m_localPlayer.Message(MessageHud.MessageType.Center, "$msg_inuse");
    }
}

public class Container : MonoBehaviour
{
    public ZNetView m_nview;
    public Inventory m_inventory = new();
    private bool m_inUse;

    public void Awake()
    {
        m_nview = Hierarchy.InParents<ZNetView>(this);
        if (m_nview == null || !m_nview.IsValid())
            return;
        m_nview.Register<long>("RPC_RequestOpen", RPC_RequestOpen);
        m_nview.Register<bool>("RPC_OpenResponse", RPC_OpenResponse);
    }

    public Inventory GetInventory() => m_inventory;

    public bool IsInUse() => m_inUse;

    public void SetInUse(bool inUse) => m_inUse = inUse;

    // Use: asks the owner to open the container.
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold || character is not Player player || m_nview == null || !m_nview.IsValid())
            return false;
        m_nview.InvokeRPC("RPC_RequestOpen", player.GetPlayerID());
        return true;
    }

    // The owner lets one at a time open it, handing over the container to the one who opens it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_RequestOpen(long uid, long playerID)
    {
        if (!m_nview.IsOwner())
            return;
        if (IsInUse())
        {
            m_nview.InvokeRPC(uid, "RPC_OpenResponse", false);
            return;
        }
        m_nview.GetZDO().SetOwner(uid);
        m_nview.InvokeRPC(uid, "RPC_OpenResponse", true);
    }

    public void RPC_OpenResponse(long uid, bool granted)
    {
        if (!granted)
        {
            if (Player.m_localPlayer != null)
                Player.m_localPlayer.Message(MessageHud.MessageType.Center, "$msg_inuse");
            return;
        }
        if (InventoryGui.instance != null)
            InventoryGui.instance.Show(this);
    }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    public Container m_currentContainer;
    private bool m_visible;

    public void Awake() => instance = this;

    public void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    public static bool IsVisible() => instance != null && instance.m_visible;

    public void Show(Container container)
    {
        m_visible = true;
        if (m_currentContainer != null && m_currentContainer != container)
            m_currentContainer.SetInUse(false);
        m_currentContainer = container;
        if (container != null)
            container.SetInUse(true);
    }

    public void Hide()
    {
        m_visible = false;
        if (m_currentContainer != null)
            m_currentContainer.SetInUse(false);
        m_currentContainer = null;
    }
}
