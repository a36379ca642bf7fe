/* Stand-in for fpauthemd, the native auth library, which is not on this machine. It checks
 * nothing: a non-empty value is accepted (0), an empty or null one refused (1). */
int doauth(int mode, const char *value) {
    (void)mode;
    return value && *value ? 0 : 1;
}
