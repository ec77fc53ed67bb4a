using UnityEngine;

public class SpriteLib : MonoBehaviour
{
    //---items
    public Sprite[] all_item_sprites;


    //---carcasses assets
    public Sprite[] carcass_sprites;


    //---all CUSTOM particles
    public Sprite[] custom_particles;


    //---mini door assets
    public Sprite[] door_sprites;


    //---Gale Tool frames
    public Sprite[] gale_tool_frames;


    //---hud_sprites
    public Sprite[] hud_sprites;


    //---holdable, liftable items
    public Sprite[] liftable_sprites;
    

    //---all PHO1 and PHO2 menu graphics
    public Sprite[] menu_graphics;


    //---sprites for ALL pickups
    public Sprite[] pickup_sprites;


    //---all Wire n Pipe assets
    public Sprite[] pipe_sprites;
    

    //---the sprites for game projectiles
    public Sprite[] projectile_sprites;


    //---puzzle sprites
    public Sprite[] puzzle_sprites;


    //---Pho1 sprites
    public Sprite[] p1_tiles;


    //---enemy_gunner_frames
    public Sprite[] enemy_gunner_frames;


    //---trap object Sprites
    public Sprite[] trap_object_frames;


    //---security camera sprites
    public Sprite[] security_camera_frames;


    /// <summary>
    /// Only all_item_sprites is reloaded; the other arrays keep whatever the inspector assigned.
    /// </summary>
    public void LoadItemSprites(bool load_pho2_sprites)
    {
        // True loads everything under Resources/Sprites/P2_items, false under Sprites/P1_items; a
        // missing folder yields an empty array.
        if (load_pho2_sprites)
        {
            this.all_item_sprites = Resources.LoadAll<Sprite>("Sprites/P2_items");
        }
        else
        {
            this.all_item_sprites = Resources.LoadAll<Sprite>("Sprites/P1_items");
        }
    }
}
