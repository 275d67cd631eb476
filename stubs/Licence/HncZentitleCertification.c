/*
 * Stand-in for the native certification library HncZentitleCertification, built with gcc by the
 * build. It always refuses: DoCertification returns the documented failure -1.
 */
int DoCertification(int office_version)
{
	return -1;
}

void CloseCertification(void)
{
}
