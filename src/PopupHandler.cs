// Answers the buttons of the popups it opened; true closes the popup.
public interface PopupHandler
{
    bool onPopupButtonPressed(string popupId, PopupButtonType buttonType);
}
