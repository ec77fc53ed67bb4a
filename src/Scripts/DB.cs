// The game's data tables (dialogue lines, translations, item/badge/shop defs, attack stats), read from the spreadsheets.
using System;
using System.Collections.Generic;

public static class DB
{
    public static string[] lines;
    public static string[] locations;
    public static Dictionary<string, string> TRANSLATE_map;
    public static Dictionary<string, Hitbox.AttackStat> AT_map;
    public static Hitbox.AttackStat t_temp_attack_stat;
    public static ItemGridLogic.ItemOrToolDef[] ITEM_DEFS;
    public static ItemGridLogic.BadgeDef[] BADGE_DEFS;
    public static ItemGridLogic.ShopItemDef[] SHOP_ITEM_DEFS;

    public static void InitializeDB() { throw new NotImplementedException("step 5"); }

    public static void LoadGameData(bool load_pho2_data) { throw new NotImplementedException("step 5"); }

    public static int GetLine(string key) { throw new NotImplementedException("step 5"); }
}
