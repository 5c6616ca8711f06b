/*
 * Keeps six static in-memory lists of clothing entries, one per category, and mirrors each list in
 * PlayerPrefs under keys made of a category prefix and a four-digit index, such as "hats_0000" and
 * "hats_0001". Initialize rebuilds the lists by reading those keys in order. AddNew appends one
 * entry to a list and its storage. Save rewrites every list's keys from index zero. Keys match
 * list positions only while every change goes through AddNew or is followed by Save.
 */
using UnityEngine;
using System.Collections;

using System;

using P31RestKit;

//-----------------------------------------------------------------------------
public class DressingRoom_Container
{
    //-------------------------------------------------------------------------
    // ArrayList of DressingRoom_Container_Entity
    static public ArrayList       Hats = new ArrayList();
    static public ArrayList       Tops = new ArrayList();
    static public ArrayList       Belts = new ArrayList();
    static public ArrayList       Bottoms = new ArrayList(); 
    static public ArrayList       Bags = new ArrayList();
    static public ArrayList       Shoes = new ArrayList();

    /// <summary>
    /// Selects the list and key prefix that AddNew uses: HAT maps to Hats and "hats_", and so on
    /// through SHOES to Shoes and "shoes_".
    /// </summary>
    public enum Type
    {
        HAT,
        TOP,
        BELT,
        BOTTOM,
        BAG,
        SHOES,
    }

    //-------------------------------------------------------------------------
    // Load all saved entries and add them to our arrays
    public static void Initialize()
    {
        // Load all PlayerPrefs hats_XXXX into our list.
        int c = 0;
        // Scans indices upward from zero and stops at the first missing key, so a gap ends the
        // category: with hats_0000, hats_0001 and hats_0003 stored, only two hats load.
        // ToString("0000") pads to four digits, so 7 gives "0007", while 12345 stays "12345".
        while (PlayerPrefs.HasKey("hats_" + c.ToString("0000")))
        {
            DressingRoom_Container_Entity newEntity = new DressingRoom_Container_Entity();
            newEntity.filename = PlayerPrefs.GetString("hats_" + c.ToString("0000"), "UNDEFINED");
            // Entries are appended to whatever the list already holds, and nothing clears it
            // first, so each extra call to Initialize adds every stored entry again. Only filename
            // is set here; image stays null.
            Hats.Add(newEntity);

            c++;
        }

        // Each category repeats the same scan with the counter reset to zero and its own prefix.
        c = 0;
        while (PlayerPrefs.HasKey("tops_" + c.ToString("0000")))
        {
            DressingRoom_Container_Entity newEntity = new DressingRoom_Container_Entity();
            newEntity.filename = PlayerPrefs.GetString("tops_" + c.ToString("0000"), "UNDEFINED");
            Tops.Add(newEntity);

            c++;
        }

        c = 0;
        while (PlayerPrefs.HasKey("belts_" + c.ToString("0000")))
        {
            DressingRoom_Container_Entity newEntity = new DressingRoom_Container_Entity();
            newEntity.filename = PlayerPrefs.GetString("belts_" + c.ToString("0000"), "UNDEFINED");
            Belts.Add(newEntity);

            c++;
        }

        c = 0;
        while (PlayerPrefs.HasKey("bottoms_" + c.ToString("0000")))
        {
            DressingRoom_Container_Entity newEntity = new DressingRoom_Container_Entity();
            newEntity.filename = PlayerPrefs.GetString("bottoms_" + c.ToString("0000"), "UNDEFINED");
            Bottoms.Add(newEntity);

            c++;
        }

        c = 0;
        while (PlayerPrefs.HasKey("bags_" + c.ToString("0000")))
        {
            DressingRoom_Container_Entity newEntity = new DressingRoom_Container_Entity();
            newEntity.filename = PlayerPrefs.GetString("bags_" + c.ToString("0000"), "UNDEFINED");
            Bags.Add(newEntity);

            c++;
        }

        c = 0;
        while (PlayerPrefs.HasKey("shoes_" + c.ToString("0000")))
        {
            DressingRoom_Container_Entity newEntity = new DressingRoom_Container_Entity();
            newEntity.filename = PlayerPrefs.GetString("shoes_" + c.ToString("0000"), "UNDEFINED");
            Shoes.Add(newEntity);

            c++;
        }
    }

    //-------------------------------------------------------------------------
    public static void AddNew(string filename, Type type)
    {
        DressingRoom_Container_Entity ent = new DressingRoom_Container_Entity();
        ent.filename = filename;

        switch (type)
        {
            case Type.HAT:
                {
                    // The current Count is used as the new key's index before Add, so with three
                    // hats stored the filename goes to hats_0003 and the entity becomes Hats[3].
                    PlayerPrefs.SetString("hats_" + Hats.Count.ToString("0000"), filename);
                    Hats.Add(ent);
                    break;
                }

            case Type.TOP:
                {
                    PlayerPrefs.SetString("tops_" + Tops.Count.ToString("0000"), filename);
                    Tops.Add(ent);
                    break;
                }

            case Type.BELT:
                {
                    PlayerPrefs.SetString("belts_" + Belts.Count.ToString("0000"), filename);
                    Belts.Add(ent);
                    break;
                }

            case Type.BOTTOM:
                {
                    PlayerPrefs.SetString("bottoms_" + Bottoms.Count.ToString("0000"), filename);
                    Bottoms.Add(ent);
                    break;
                }

            case Type.BAG:
                {
                    PlayerPrefs.SetString("bags_" + Bags.Count.ToString("0000"), filename);
                    Bags.Add(ent);
                    break;
                }

            case Type.SHOES:
                {
                    PlayerPrefs.SetString("shoes_" + Shoes.Count.ToString("0000"), filename);
                    Shoes.Add(ent);
                    break;
                }
        }

        // Save then rewrites every category from the in-memory lists, so changes made to any list
        // elsewhere and not yet saved are written out here too.
        Save();
    }

    public static void Save()
    {
        int c = 0;

        foreach (DressingRoom_Container_Entity ent in Hats)
        {
            PlayerPrefs.SetString("hats_" + c.ToString("0000"), ent.filename);
            c++;
        }

        // After the loop c equals the list's count, so this removes the key one past the end. If
        // the list shrank from five saved hats to three, for example, keys 0000 to 0002 are
        // rewritten and hats_0003 is deleted. hats_0004 stays stored, but Initialize stops at the
        // gap and never loads it.
        PlayerPrefs.DeleteKey("hats_" + c.ToString("0000"));


        c = 0;
        foreach (DressingRoom_Container_Entity ent in Tops)
        {
            PlayerPrefs.SetString("tops_" + c.ToString("0000"), ent.filename);
            c++;
        }

        PlayerPrefs.DeleteKey("tops_" + c.ToString("0000"));


        c = 0;
        foreach (DressingRoom_Container_Entity ent in Belts)
        {
            PlayerPrefs.SetString("belts_" + c.ToString("0000"), ent.filename);
            c++;
        }

        PlayerPrefs.DeleteKey("belts_" + c.ToString("0000"));


        c = 0;
        foreach (DressingRoom_Container_Entity ent in Bottoms)
        {
            PlayerPrefs.SetString("bottoms_" + c.ToString("0000"), ent.filename);
            c++;
        }

        PlayerPrefs.DeleteKey("bottoms_" + c.ToString("0000"));


        c = 0;
        foreach (DressingRoom_Container_Entity ent in Bags)
        {
            PlayerPrefs.SetString("bags_" + c.ToString("0000"), ent.filename);
            c++;
        }

        PlayerPrefs.DeleteKey("bags_" + c.ToString("0000"));


        c = 0;
        foreach (DressingRoom_Container_Entity ent in Shoes)
        {
            PlayerPrefs.SetString("shoes_" + c.ToString("0000"), ent.filename);
            c++;
        }

        PlayerPrefs.DeleteKey("shoes_" + c.ToString("0000"));
    }

    //-------------------------------------------------------------------------
    public static void _ClearAll()
    {
        // Removing only index 0000 of each prefix is enough to make Initialize load nothing, since
        // its scan stops at the first missing key. Higher keys stay in PlayerPrefs, and the
        // in-memory lists are left unchanged.
        PlayerPrefs.DeleteKey("hats_0000");
        PlayerPrefs.DeleteKey("tops_0000");
        PlayerPrefs.DeleteKey("belts_0000");
        PlayerPrefs.DeleteKey("bottoms_0000");
        PlayerPrefs.DeleteKey("bags_0000");
        PlayerPrefs.DeleteKey("shoes_0000");
    }
}
