namespace V.Forms
{
	/// <summary>
	/// Names the glyphs a control can draw; nothing else in this form uses it.
	/// </summary>
	public enum ControlImages { DropDown, Checkmark, Bullet }
}
