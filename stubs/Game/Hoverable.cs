// Stand-in for the game's Hoverable and Interactable (global namespace): what a thing the player looks at
// shows, and what it does when used.
public interface Hoverable
{
    string GetHoverText();

    string GetHoverName();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);

    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}
