namespace HADS
{
}
