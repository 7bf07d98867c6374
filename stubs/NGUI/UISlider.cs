// Stand-in for NGUI's UISlider: a progress bar the player drags (headless: value set by the host).
public class UISlider : UIProgressBar
{
}
