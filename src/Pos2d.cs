/// <summary>
/// Integer grid position on the X and Z axes plus a Cost field. The constructor and all three
/// operators set Cost to zero. Equality uses only X and Z, and the operators combine the two
/// positions component by component; for example, (2,3)*(4,5) gives (8,15).
/// </summary>
public struct Pos2d
{
	public int X;

	public int Z;

	public int Cost;

	public Pos2d(int x, int z)
	{
		this.X = x;
		this.Z = z;
		this.Cost = 0;
	}

	public static Pos2d operator +(Pos2d pos1, Pos2d pos2)
	{
		return new Pos2d
		{
			X = pos1.X + pos2.X, 
			Z = pos1.Z + pos2.Z
		};
	}

	public static Pos2d operator -(Pos2d pos1, Pos2d pos2)
	{
		return new Pos2d
		{
			X = pos1.X - pos2.X, 
			Z = pos1.Z - pos2.Z
		};
	}

	public static Pos2d operator *(Pos2d pos1, Pos2d pos2)
	{
		return new Pos2d
		{
			X = pos1.X * pos2.X, 
			Z = pos1.Z * pos2.Z
		};
	}

	public override bool Equals(object obj)
	{
		Pos2d pos2d = (Pos2d)obj;
		return pos2d.X == this.X && pos2d.Z == this.Z;
	}

	public override int GetHashCode()
	{
		// Summing the component hashes gives (1,2) and (2,1) the same hash, but they still compare
		// unequal.
		return X.GetHashCode() + Z.GetHashCode();
	}

	public override string ToString()
	{
		return string.Format("[{0}, {1}]", X, Z);
	}
}
