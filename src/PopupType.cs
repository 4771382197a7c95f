using System;

// How a popup goes away; read as bits: AUTO_CANCEL ones close by themselves after their time, REPLACEABLE ones give way to the next popup.
[Flags]
public enum PopupType
{
    MANUAL_CANCEL = 0,
    AUTO_CANCEL = 1,
    REPLACEABLE = 2,
    TIMED_CANCEL = AUTO_CANCEL | 4,
    AUTO_DISMISS = AUTO_CANCEL | 8,
    YESNO = AUTO_CANCEL | 16,
    OK = 32,
    YELLOW_HINT_BOX = REPLACEABLE | 64,
    Wait = REPLACEABLE | 128,
    Option = REPLACEABLE | 256,
}
