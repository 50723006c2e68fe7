/*
 * Turns one command into a framed byte message, and a received payload back into command objects.
 * CommandToBytes has the command write its data first, so that the data's length is known. It then
 * puts the type and that length ahead of the data and wraps the result in the header.
 * ParseCommands walks the payload one command at a time. It checks each length before copying that
 * command's data out, then builds the command from its type. The Read helpers advance a shared
 * index and throw when the data ends early. Numbers go through BitConverter, so they follow the
 * machine's byte order.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace AssemblyCSharp.NetworkCommunication
{
	/// <summary>
	/// Binary wire format of the GT commands. A message is an 8 byte header [171, 186, payload length (Int32), 171, 186]
	/// followed by the payload; the payload holds one or more commands, each [type (byte)][data length (Int32)][data].
	/// </summary>
	public static class GTMobileCommandParser
	{
		public static byte[] CommandToBytes(IGTMobileCommand cmd, int protocolVersion)
		{
			var data = new List<byte>();
			cmd.AppendBytes(data, protocolVersion);

			var payload = new List<byte>();
			AppendByte((byte)cmd.Type, payload);
			AppendInt(data.Count, payload);
			payload.AddRange(data);

			// Example: a command with 3 data bytes gives a payload of 1 + 4 + 3 = 8 bytes, and a
			// message of 8 + 8 = 16 bytes whose Int32 field holds 8.
			var message = new List<byte> { 171, 186 };
			AppendInt(payload.Count, message);
			message.Add(171);
			message.Add(186);
			message.AddRange(payload);
			return message.ToArray();
		}

		public static IGTMobileCommand[] ParseCommands(byte[] payload, int protocolVersion)
		{
			var commands = new List<IGTMobileCommand>();
			int index = 0;
			while (index < payload.Length)
			{
				var type = (GTMobileCommandType)ReadByte(payload, ref index);
				int length = ReadInt(payload, ref index);
				// Checked before the copy, so a negative length or one past the payload's end
				// fails with its value. Comparing against payload.Length - index avoids the sum
				// index + length.
				if (length < 0 || length > payload.Length - index)
				{
					throw new ArgumentException("Invalid command length: " + length);
				}

				// An unknown type throws, so none of this payload's commands are returned, not
				// even those parsed before it.
				var command = GTMobileCommands.CreateInstance(type);
				if (command == null)
				{
					throw new ArgumentException("Unknown command type: " + type);
				}

				// The command reads only its own data, so a shorter command (an older version) ends where its data ends.
				var data = new byte[length];
				Array.Copy(payload, index, data, 0, length);
				command.SetFromBytes(data, 0, length, protocolVersion);
				commands.Add(command);
				index += length;
			}
			return commands.ToArray();
		}

		public static void AppendByte(byte value, List<byte> buffer)
		{
			buffer.Add(value);
		}

		public static void AppendBool(bool value, List<byte> buffer)
		{
			buffer.Add(value ? (byte)1 : (byte)0);
		}

		public static void AppendShort(short value, List<byte> buffer)
		{
			buffer.AddRange(BitConverter.GetBytes(value));
		}

		public static void AppendInt(int value, List<byte> buffer)
		{
			buffer.AddRange(BitConverter.GetBytes(value));
		}

		public static void AppendString(string value, List<byte> buffer)
		{
			// A null string is written like an empty one: length 0 and no bytes. The length counts
			// UTF-8 bytes, not characters.
			var bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
			AppendInt(bytes.Length, buffer);
			buffer.AddRange(bytes);
		}

		public static byte ReadByte(byte[] data, ref int index)
		{
			CheckAvailable(data, index, 1);
			return data[index++];
		}

		public static bool ReadBool(byte[] data, ref int index)
		{
			return ReadByte(data, ref index) != 0;
		}

		public static short ReadShort(byte[] data, ref int index)
		{
			CheckAvailable(data, index, 2);
			short value = BitConverter.ToInt16(data, index);
			index += 2;
			return value;
		}

		public static int ReadInt(byte[] data, ref int index)
		{
			CheckAvailable(data, index, 4);
			int value = BitConverter.ToInt32(data, index);
			index += 4;
			return value;
		}

		public static string ReadString(byte[] data, ref int index)
		{
			int length = ReadInt(data, ref index);
			if (length < 0)
			{
				throw new ArgumentException("Invalid string length: " + length);
			}
			CheckAvailable(data, index, length);
			string value = Encoding.UTF8.GetString(data, index, length);
			index += length;
			return value;
		}

		private static void CheckAvailable(byte[] data, int index, int count)
		{
			// Example: reading an Int32 at index 6 of a 9-byte array needs 6 + 4 = 10 > 9 bytes,
			// so it throws.
			if (index < 0 || index + count > data.Length)
			{
				throw new ArgumentOutOfRangeException("index", "The data ends before the value");
			}
		}
	}
}
