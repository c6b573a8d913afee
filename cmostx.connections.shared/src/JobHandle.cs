/*
 * Identifies a job three ways: a number, a text ID and a Guid. The private constructor serves
 * serializers.
 */
namespace cmostx.connections.shared;

public class JobHandle
{
    private JobHandle() { }

    public JobHandle(int numberID, string textID, Guid guid) {
        Nuid = numberID;
        Tuid = textID;
        Guid = guid;
    }

    public int Nuid { get; set; }

    public string Tuid { get; set; } = null!;

    public Guid Guid { get; set; }
}
