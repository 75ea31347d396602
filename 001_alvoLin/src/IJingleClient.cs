namespace alvoLin
{
}
