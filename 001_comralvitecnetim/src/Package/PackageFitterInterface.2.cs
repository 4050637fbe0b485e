namespace com.ralvitec.net.im.Package
{
    public enum ParsePackageResultType
    {
        Success,
        DataIllegal,
        LengthNotEnough,
        VersionMismatch
    }

    public interface PackageFitterInterface
    {
        ParsePackageResultType ParseAPackage();
        object getAPackage();
        int getPackageSize();
    }
}
