// Stand-in for NGUI's UISprite: a widget showing one named sprite of the atlas.
public class UISprite : UIWidget
{
	public string spriteName;
}
