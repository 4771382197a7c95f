// The buttons of a popup; (type - 1) * 2 is the place of its normal and pressed textures in "btnTextureList".
public enum PopupButtonType
{
    NONE = 0,
    OK = 1,
    CANCEL = 2,
}
