/// <summary>
/// GUS dialog options. Bits 4-5 hold the character: CharacterWelcome is the field's lowest value
/// and CharacterFonz its all-ones pattern, which GUSDialog uses as the mask; the face index is
/// (character - CharacterWelcome) &gt;&gt; 4.
/// </summary>
[System.Flags]
public enum GUSFlags
{
	None = 0,
	IconText = 0x1,
	NoBackground = 0x2,
	Modal = 0x4,
	ExplicitModal = 0x8,
	CharacterWelcome = 0x10,
	CharacterFonz = 0x30,
	ExplicitNonModal = 0x40,
	SkipAnimateIn = 0x80,
	VariableWidth = 0x100,
	BottomRight = 0x200,
	LeftRight = 0x400,
}
