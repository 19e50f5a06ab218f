/*
 * Supplies TOrg items by ID or as a full list and resolves org names. It raises events when items
 * are added, changed or deleted, with deletion passing only the ID, and carries a settable version
 * number.
 */
using System;
using System.Collections.Generic;

namespace TalkBase
{
    public interface IOrgInfoProvider<TOrg>
    {
        TOrg Get(string itemID);
        List<TOrg> GetItems();
        String GetOrgName(string orgID);

        event ESBasic.CbGeneric<TOrg> OrgItemAdded;
        event ESBasic.CbGeneric<TOrg> OrgItemChanged;
        event ESBasic.CbGeneric<string> OrgItemDeleted;

        int Version{get;set;}
    }
}
