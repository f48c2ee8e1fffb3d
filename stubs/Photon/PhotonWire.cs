// Stands in for Photon's network protocol, shared by the PUN client stand-in and the server
// stand-in: a message is a count followed by that many strings. Not Photon's protocol.
using System.IO;

internal static class PhotonWire {
	internal static void Write(Stream stream, params string[] message) {
		MemoryStream buffer = new MemoryStream();
		BinaryWriter writer = new BinaryWriter(buffer);
		writer.Write(message.Length);
		foreach (string part in message) {
			writer.Write(part);
		}
		lock (stream) {
			stream.Write(buffer.ToArray(), 0, (int)buffer.Length);
		}
	}

	internal static string[] Read(BinaryReader reader) {
		string[] message = new string[reader.ReadInt32()];
		for (int i = 0; i < message.Length; i++) {
			message[i] = reader.ReadString();
		}
		return message;
	}
}
