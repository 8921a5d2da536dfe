using System.Collections;
using CoDIA.Infrastructure.Logging;
using DeviceDriverAccess.Types;

namespace ZenbeFen.DeviceDriver.UploadDownload
{
  /// <summary>
  /// An immutable value holding one menu entry that passed the parsing filters.
  /// </summary>
  internal struct MenuItem
  {
    // Constructor
    public MenuItem(string tloName, short tloId, eTLOKind tloKind, eMenuItemQualifier menuItemQualifier)
    {
      _TloName = tloName;
      _TloId = tloId;
      _TloKind = tloKind;
      _MenuItemQualifier = menuItemQualifier;
    }

    // Members
    private readonly string _TloName;
    private readonly short _TloId;
    private readonly eTLOKind _TloKind;
    private readonly eMenuItemQualifier _MenuItemQualifier;

    // Properties
    public string TloName
    {
      get
      {
        return _TloName;
      }
    }
    public short TloId
    {
      get
      {
        return _TloId;
      }
    }
    public eTLOKind TloKind
    {
      get
      {
        return _TloKind;
      }
    }
    public eMenuItemQualifier MenuItemQualifier
    {
      get
      {
        return _MenuItemQualifier;
      }
    }

  }

  internal sealed class MenuItemsAttributeObserveAction : AttributeObserveAction
  {

    // MenuItems value
    private ArrayList _Items;

    public MenuItemsAttributeObserveAction(UploadDownloadAction parent) :
      base((short)eMENUAttribute.atrMENUMenuItemNames, "MENU_ITEMS", parent)
    {
      // Stays null until the attribute has been parsed. MenuAction checks for null before using
      // it.
      _Items = null;
    }
    public IList Items
    {
      get
      {
        return _Items;
      }
    }

    protected override bool CanCancel
    {
      get
      {
        return false;
      }
    }

    protected override bool CanAbort
    {
      get
      {
        return false;
      }
    }

    protected override bool CheckEndObserveConditions()
    {
      AttributeValue attrValue = GetAttributeValue();

      // Check attribute value and validation
      bool endCondition = (((attrValue.AttributeFlags & tAttributeFlags.AttributeFlag_Valid) != tAttributeFlags.AttributeFlag_Valid) && (attrValue.Value) is IAttrValueMenuItems);
      return endCondition;
    }

    protected override void ParseAttributeValue()
    {
      IAttrValueMenuItems attrItems;
      AttributeValue attrValue;
      // The list is always created, so after parsing Items is non-null, even when the value is not
      // a menu-item list.
      ArrayList parsedMenuItemList = new ArrayList();

      attrValue = GetAttributeValue();
      attrItems = (attrValue.Value) as IAttrValueMenuItems;

      if (attrItems != null)
      {
        ushort itemCount = attrItems.GetItemCount();

        for (ushort i = 0; i < itemCount; i++)
        {
          string name = attrItems.GetItemAttribute_Name(i);
          short tloId = attrItems.GetItemAttribute_TLOId(i);
          eTLOKind tloKind = attrItems.GetItemAttribute_Kind(i);
          eMenuItemQualifier qualifier = attrItems.GetItemAttribute_Qualifier(i);

          // Entries with TloId 0 or an empty name are dropped without a log entry.
          if (tloId != 0 && name != null && name.Length > 0)
          {
            switch (tloKind)
            {
              case eTLOKind.TLO_MENU:
              case eTLOKind.TLO_METHOD:
              case eTLOKind.TLO_VARIABLE:
                try
                {
                  // Presence is checked online for each entry. An exception drops only that entry,
                  // and parsing goes on.
                  tListItemFlags participantFlags = attrItems.GetItem_Flags(i, Manager.Host.DeviceDriver, eOnOfflineIdx.Online);
                  // Only entries flagged Present are kept. Entries without the flag are logged and
                  // skipped.
                  if ((participantFlags & tListItemFlags.eFlagPresent) == tListItemFlags.eFlagPresent)
                  {
                    MenuItem menuItem = new MenuItem(name, tloId, tloKind, qualifier);
                    parsedMenuItemList.Add(menuItem);
                  }
                  else
                  {
                    Log.Warn(this, string.Format("A menu item with [NOT PRESENT] flag is ignored. MenuItem TLO={0}, MENU TLO={1}", name, this.TloName));
                  }
                }
                catch (System.Exception ex)
                {
                  string message = string.Format("A a menu item is ignored due to error on getting item flags. MenuItem TLO={0}, MENU TLO={1}, Exception={2}", name, this.TloName, ex.ToString());
                  Log.Warn(this, message);
                }
                break;
              case eTLOKind.undefined:
                {
                  string message = string.Format("A menu item with unknown kind is ignored. MenuItem TLO={0}, MENU TLO={1}", name, this.TloName);
                  Log.Warn(this, message);
                }
                break;
              // Any other kind is dropped silently.
              default:
                break;
            }
          }
        }
      }

      // Device order is kept, so the children execute in the order the menu lists them.
      _Items = parsedMenuItemList;

    }

  }
}
