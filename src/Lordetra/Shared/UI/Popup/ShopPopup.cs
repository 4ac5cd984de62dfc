/// <summary>
/// Popup that registers itself as the static Instance when it awakes; the last one to awake is the
/// one used.
/// </summary>
public class ShopPopup : Popup
{
    public static ShopPopup Instance { get; private set; }

	protected void Awake() => Instance = this;
}
