using System.Collections.Generic;
using Mimenia.SDK.Items;
using UnityEngine;

/// <summary>
/// Контроллер отвечает за механики открытия зон.
/// Его методы вызывается сразу же после выбора области для обработки цен и прочих факторов.
/// </summary>
public abstract class AreaInfoController : MonoBehaviour
{
    /// <summary>
    /// Area calls these on each read of its price, reward, time and unlockability; only the time is
    /// cached in Area.
    /// </summary>
    public abstract bool GetAreaUnlockable(Area _area);

    public abstract List<Item> GetAreaPrice(Area _area, List<Item> _customPrice);

    public abstract List<Item> GetAreaReward(Area _area, List<Item> _customReward);

    public abstract int GetAreaUnlockTime(Area _area, int _customTime);
}
