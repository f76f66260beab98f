/*
 * Writes imported track and gradient records to headerless binary files at the path given to the
 * constructor. Each record's fields go back to back in a fixed order, so a reader must use the
 * same order and field types.
 */
using System.IO;
using Syleto.Import;
using Syleto.Import.GraHelper;
using Syleto.Import.TraHelper;


namespace Syleto.Export;

public class Writer
{
	private FileInfo File { get; }

	public Writer(FileInfo file)
	{
		File = file;
	}

	public void WriteBinaryTraFile(Syleto.Import.TraHelper.TraEntities data)
	{
	    
		// FileMode.Create replaces any existing file, and both methods write to the same path, so
		// the later call overwrites the earlier output.
		using (FileStream fs = new FileStream(File.FullName, FileMode.Create))
		{
			using (BinaryWriter writer = new BinaryWriter(fs))
			{
				// No record count is written, so an empty collection gives a zero-length file.
				foreach (TrackRecord track in data.Collection)
				{
					writer.Write(track.startRadius);
					writer.Write(track.endRadius);
					writer.Write(track.X);
					writer.Write(track.Y);
					writer.Write(track.tangentAngle);
					writer.Write(track.chainage);
					writer.Write(track.id);
					writer.Write(track.length);
					writer.Write(track.startCant);
					writer.Write(track.endCant);
					writer.Write(track.c);
				}
			}
		}
	}

	public void WriteBinaryGraFile(Syleto.Import.GraHelper.GraEntities data)
	{
	    
		using (FileStream fs = new FileStream(File.FullName, FileMode.Create))
		{
			using (BinaryWriter writer = new BinaryWriter(fs))
			{
				foreach (GradientRecord gradient in data.Collection)
				{
					writer.Write(gradient.chainage);
					writer.Write(gradient.height);
					writer.Write(gradient.radius);
					writer.Write(gradient.tangentLength);
					writer.Write(gradient.pointIndex);
				}
			}
		}
	}
}
