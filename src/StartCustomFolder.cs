/*
 * Defines a tile start-page folder whose text starts empty and is stored after the base page data
 * on both load and save; Auto always reads false and ignores assignments.
 */
using System.IO;


// ---------------------------------------------------------------- STARTCUSTOMFOLDER
namespace Splash
{
public class StartCustomFolder : StartPage
{
	public StartCustomFolder(StartPage parent)
		: base(StartItem.Representations.Tile, parent)
	{
		m_Text = "";
	}

	public StartCustomFolder(DataReader reader, StartPage parent)
		: base(reader, parent)
	{
		m_Text = reader.ReadString();
	}

	public override void Save(DataWriter writer)
	{
		base.Save(writer);
		((BinaryWriter)writer).Write(m_Text);
	}

	public override bool Auto
	{
		get { return false; }
		set { }
	}

	public override Types Type
	{
		get { return Types.CustomFolder; }
	}
}
}
