/*
 * A contract for encoding a mesh to a stream and reporting its tag and format version.
 */
namespace RenleDex {
	public interface MeshEncoder {
		void encode(ExporterMesh m, CtmOutputStream output);
		int getTag();
		int getFormatVersion();
	}

}
