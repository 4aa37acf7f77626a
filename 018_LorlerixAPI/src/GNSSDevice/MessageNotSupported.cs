using System.IO;
using System;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API.GNSSDevice
{
/// <summary>
/// Used when parsing MessageSupport messages from a Rover. Rovers return a
/// complete list of the message they support, regardless of whether they
/// understand the message type (forward compatibility). This class is used
/// to represent the messages the Rover supports which the consumer does not.
/// </summary>
public class MessageNotSupported : IMessageSupportConfig
{
	/// <summary>
	/// Must be non-null before BytesRequired, Encode or WriteTo are used.
	/// </summary>
	private string name;

	/// <summary>
	/// Initializes a new instance of the <see cref="MessageNotSupported"/> class.
	/// </summary>
	/// <param name="_name">The _name.</param>
	public MessageNotSupported( string _name )
	{
		this.name = _name;
	}

	#region IMessageSupportConfig Members

	/// <summary>
	/// Gets the name.
	/// </summary>
	/// <value>The name.</value>
	public string Name { get { return name; } }
	/// <summary>
	/// Gets a value indicating whether this instance is supported.
	/// </summary>
	/// <value>
	/// <c>true</c> if this instance is supported; otherwise, <c>false</c>.
	/// </value>
	public bool IsSupported { get { return false; } }
	/// <summary>
	/// Gets or sets a value indicating whether this instance is enabled.
	/// </summary>
	/// <value>
	/// <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
	/// </value>
	public bool IsEnabled { get { return false; } set { } }

	/// <summary>
	/// Occurs when [is enabled changed].
	/// </summary>
	public event EventHandler IsEnabledChanged { add { } remove { } }

	#endregion

	#region IFlattenable Members

	/// <summary>
	/// Gets the bytes required.
	/// </summary>
	/// <value>The bytes required.</value>
	public int BytesRequired { get { return 2 + this.name.Length; } }
	/// <summary>
	/// Decodes the specified bytes.
	/// </summary>
	/// <param name="bytes">The bytes.</param>
	/// <returns></returns>
	public bool Decode( Bytes bytes )
	{
		Stream stream = new BytesReader( bytes );
		OrderedBinaryReader reader = new OrderedBinaryReader( stream, ByteOrder.PC );

		// Uses the same PC byte order as Encode, so the two round-trip.
		return ReadFrom( reader );
	}

	/// <summary>
	/// Encodes this instance.
	/// </summary>
	/// <returns></returns>
	public Bytes Encode()
	{
		Bytes array = new Bytes();
		array.Capacity = BytesRequired;

		Stream stream = new BytesWriter( array );
		OrderedBinaryWriter writer = new OrderedBinaryWriter( stream, ByteOrder.PC );
		WriteTo( writer );
		return array;
	}

	/// <summary>
	/// Reads from.
	/// </summary>
	/// <param name="reader">The reader.</param>
	/// <returns></returns>
	public bool ReadFrom( BinaryReader reader )
	{
		try
		{
			// The order must mirror WriteTo: the string first, then the bool.
			this.name = reader.ReadString();
			// The stored flag is discarded, because IsSupported is always false.
			reader.ReadBoolean();
			return true;
		}
		catch ( Exception )
		{
			// assume buffer length isn't big enough
			// since we have no other way to error out
			return false;
		}
	}

	/// <summary>
	/// Writes the state to the specified writer.
	/// </summary>
	/// <param name="writer">The writer.</param>
	public void WriteTo( BinaryWriter writer )
	{
		writer.Write( this.name );
		writer.Write( IsSupported );
	}
	#endregion
}
}
