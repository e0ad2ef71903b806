// Placeholder: Boolean2D.cs and SOLRABEXAddNewPart.cs import GameDraw.Customization but use nothing from it
// (the customizer types must live in GameDraw, where Randomize.cs and others look). Delete this file
// together with those two using lines.
namespace GameDraw.Customization { }
