Placeholder message pack of the installer payload (Korean).
