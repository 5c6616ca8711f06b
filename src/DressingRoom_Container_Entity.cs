using UnityEngine;
using System.IO;


using P31RestKit;

public class DressingRoom_Container_Entity
{
    //------------------------------------------------------
    public string filename;
    public Texture2D image;

    public DressingRoom_Container_Entity()
    {
        image = null;
    }

    public void LoadResouces() // Do not call this until you need to use resources
    {
        // The 4x4 size is a placeholder; LoadImage resizes the texture to the decoded image.
        image = new Texture2D(4, 4);
        byte[] fileData = File.ReadAllBytes(filename);

        
        image.LoadImage(fileData);
    }
}
